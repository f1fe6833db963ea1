/*
 * Button handlers that toggle the assigned light's object and the SeeThroughSystem component on
 * the main camera, each skipped when absent.
 */
using UnityEngine;
using UnityEngine.UI;

public class GlobalLightTurnOnOffUI : MonoBehaviour
{
    public Light light;

    public void TurnOnOff()
    {
        if (light != null)
        {
            light.SetActive(!light.gameObject.activeSelf);
        }
    }

    public void STSTurnOnOff()
    {
        SeeThroughSystem ss = Camera.main.GetComponent<SeeThroughSystem>();
        if (ss != null)
        {
            ss.enabled = !ss.enabled;
        }

    }
}
