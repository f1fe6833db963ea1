/*
 * Mirrors this component's enabled state onto two lists: enabling shows activeVisible and hides
 * inactiveVisible, and disabling does the reverse. An object in both lists ends up in the state
 * set by the later loop.
 */
using UnityEngine;

public class SwitchActiveList : MonoBehaviour
{
    public GameObject[] activeVisible;
    public GameObject[] inactiveVisible;

    void OnEnable()
    {
        foreach (GameObject obj in activeVisible)
        {
            obj.SetActive(true);
        }

        foreach (GameObject obj in inactiveVisible)
        {
            obj.SetActive(false);
        }
    }
	
    void OnDisable()
    {
        foreach (GameObject obj in activeVisible)
        {
            obj.SetActive(false);
        }

        foreach (GameObject obj in inactiveVisible)
        {
            obj.SetActive(true);
        }
    }
}
