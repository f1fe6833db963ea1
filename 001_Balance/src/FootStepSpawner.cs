/*
 * Tracks the object's height every frame and places a footprint prefab each time the object rises
 * above groundY and then drops back below it. The prefab goes at the landing point with the
 * object's rotation. No footprint is placed if an existing one lies within skipSpawnRange,
 * measured on the horizontal plane. The footprint list is static, so this check covers footprints
 * from every spawner. When a character is assigned, its entity also handles onStepAppears for each
 * footprint placed.
 */
using System.Collections.Generic;
using FullInspector;
using Balance;
using UnityEngine;


public class FootStepSpawner : BaseBehavior
{
    public ICharacterModifyAction onStepAppears;
    public GameObject prefab;
    public float groundY;
    public float skipSpawnRange = 0.1f;

    [HideInInspector]
    public Character character; 
    /// <summary>
    /// Entries become null once their footprint object is destroyed. ExistFootstepInPos removes
    /// those entries while it searches.
    /// </summary>
    static List<GameObject> allFootsteps = new List<GameObject>();

    Vector3 prevPos;
    State state;

    void Start()
    {
        prevPos = transform.position;
        state = State.Stand;
    }


    /// <summary>
    /// Ignores height by zeroing Y on both points, and compares squared distances. For example, a
    /// range of 0.1 gives a threshold of 0.01, so a footprint 0.05 away (0.0025) counts as present.
    /// </summary>
    static bool ExistFootstepInPos(Vector3 pos, float distRange)
    {
        pos.y = 0f;
        for (int i = 0; i < allFootsteps.Count; i++)
        {
            var obj = allFootsteps[i];
            if (obj == null)
            {
                // Stepping the index back keeps it on the element that shifted into the removed
                // slot.
                allFootsteps.RemoveAt(i--);
                continue;
            }
            Vector3 spPos = obj.transform.position;
            spPos.y = 0f;
            if ((spPos - pos).sqrMagnitude < distRange * distRange)
            {
                return true;
            }
        }
        return false;
    }

    void Update()
    {
        var pos = transform.position;

        switch (state)
        {
            case State.Stand:
                if (pos.y > groundY)
                {
                    state = State.MoveUp;
                }
                break;
            case State.MoveUp:
                // The first frame whose height is lower than the previous frame's marks the top of
                // the step.
                if (pos.y < prevPos.y)
                {
                    state = State.MoveDown;
                }
                break;
            case State.MoveDown:
                // A footprint needs the full cycle: rising above groundY, then falling below it. A
                // height exactly equal to groundY never leaves Stand.
                if (pos.y < groundY)
                {                    
                    state = State.Stand;
                    if (!ExistFootstepInPos(pos, skipSpawnRange))
                    {
                        var obj = Instantiate(prefab);
                        if (character != null)
                        {
                            character.Entity.HandleAction(onStepAppears);                 
                        }
                        obj.transform.position = pos;
                        obj.transform.rotation = transform.rotation;
                        allFootsteps.Add(obj);
                    }
                }
                break;
        }
        // Must run after the switch on every frame, so that MoveUp compares against the previous
        // frame's height.
        prevPos = pos;
    }

    enum State
    {
        MoveUp,
        MoveDown,
        Stand,
    }
}
