/*
 * Adds every instance to one static list as it wakes; PrefabRef is a hidden field that holds a
 * reference of the same type.
 */
using FullInspector;
using System.Collections.Generic;
using UnityEngine;

public class ObjectWithPrefabRef : BaseBehavior
{
    [HideInInspector]
    public ObjectWithPrefabRef PrefabRef;

    private static List<ObjectWithPrefabRef> objectWithPrefabs;
    public static List<ObjectWithPrefabRef> ObjectWithPrefabs
    {
        get
        {
            // The list is created on first access, whether that comes from Awake or from any other
            // reader.
            if (objectWithPrefabs == null)
            {
                objectWithPrefabs = new List<ObjectWithPrefabRef>();
            }
            return objectWithPrefabs;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        ObjectWithPrefabs.Add(this);
    }

    private void OnDestroy()
    {
        if (objectWithPrefabs != null)
        {
            objectWithPrefabs.Remove(this);
        }
    }
}
