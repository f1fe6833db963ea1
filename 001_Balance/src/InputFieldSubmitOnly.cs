/*
 * Runs inspector-bound end-edit handlers only when editing did not end through a selection change,
 * by turning each one off and adding a listener that forwards the text by SendMessage.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class InputFieldSubmitOnly : InputField
{
    protected override void Start()
    {
        base.Start();

        for (int i = 0; i < onEndEdit.GetPersistentEventCount(); i++)
        {
            // Copied per iteration because the lambda would otherwise capture the shared loop
            // variable and use its final value.
            int persistenceEventListenerIndex = i;
            onEndEdit.SetPersistentListenerState(persistenceEventListenerIndex, UnityEventCallState.Off);
            onEndEdit.AddListener (delegate (string text) 
            {
                if (!EventSystem.current.alreadySelecting)
                    onEndEdit.GetPersistentTarget(persistenceEventListenerIndex)
                             .SendMessage(onEndEdit.GetPersistentMethodName(persistenceEventListenerIndex),
                                           text);
            });
        }
    }
}
