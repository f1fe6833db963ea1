/*
 * Holds the Text shown inside a framed caption prefab, exposed for reading and replacing.
 */
using UnityEngine;
using UnityEngine.UI;

public class FramedLabel : MonoBehaviour
{
    [SerializeField] Text label;

    public Text Label
    {
        get
        {
            return label;
        }

        set
        {
            label = value;
        }
    }
}
