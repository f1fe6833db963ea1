/*
 * Setting index activates only the child at that position and deactivates the rest; with the flag
 * on, an index past the end shows the last child.
 */
using UnityEngine;

public class SetChildAtIndex : MonoBehaviour
{
    [SerializeField]
    private bool activateLastIfOverflaw = true;

    public int index
    {
        set
        {
            int i = 0;
            Transform lastChild = null;
            foreach (Transform child in transform)
            {
                lastChild = child;
                child.SetActive(i == value);
                i++;
            }

            // A negative index leaves every child inactive.
            if (activateLastIfOverflaw && value >= i && lastChild != null)
            {
                lastChild.SetActive(true);
            }
        }
    }
}
