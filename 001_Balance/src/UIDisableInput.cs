/*
 * Blocks UI pointer input and navigation through one shared counter. DisableInput and EnableInput
 * step the trigger with ++ and --, and the trigger's callback hands UpdateState the opposite of
 * its flag. While input is disabled, every enabled PointerInputModule on the current EventSystem
 * is turned off and remembered. Enabling again turns back on only the modules this class switched
 * off.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using Logs.Internal;

public class UIDisableInput : Singleton<UIDisableInput>
{
    public UIDisableInput()
    {
        disableTrigger = new ZeroCounterTrigger((b) => UpdateState(!b));
    }

    private ZeroCounterTrigger disableTrigger;
    List<PointerInputModule> disabled = new List<PointerInputModule>();

    public void DisableInput()
    {
        disableTrigger ++;
    }

    public void EnableInput()
    {
        disableTrigger --;
    }

    public bool IsInputDisabled
    {
        get { return disableTrigger.isActive; }
    }

    void UpdateState(bool enabled)
    {
        int i;
        for (i = 0; i < disabled.Count; i++)
        {
            // Unity objects destroyed in the meantime test as false and are skipped.
            if (disabled[i])
            {
                disabled[i].enabled = true;
            }
        }
        disabled.Clear();

        var sys = EventSystem.current;
        if (sys == null)
            return;
        sys.sendNavigationEvents = enabled;
        if (!enabled)
        {
            //if there is an EventSystem we have to disable all input modules otherwise they will trigger !
            var modules = sys.GetComponents<PointerInputModule>();
            if (modules != null)
            {
                for (i = 0; i < modules.Length; i++)
                {
                    var m = modules[i];
                    if(m.enabled)
                    {
                        m.enabled = false;
                        disabled.Add(m);
                    }
                }
            }
            //update EventSystem
            sys.enabled = false;
            // Toggling the component runs the EventSystem's OnDisable and OnEnable handlers after
            // its modules have changed.
            sys.enabled = true;
        }
    }

}
