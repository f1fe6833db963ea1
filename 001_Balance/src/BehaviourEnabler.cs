/*
 * Enables the given component once, delay seconds after Start, through an Invoke that finds the
 * method by name.
 */
using UnityEngine;

public class BehaviourEnabler : MonoBehaviour
{
    [SerializeField]
    private float delay;
    [SerializeField]
    private Behaviour component;

    //Use this for initialization
    void Start ()
	{
		Invoke("EnableComponent", delay);
	}

    void EnableComponent()
    {
        component.enabled = true;
    }
}
