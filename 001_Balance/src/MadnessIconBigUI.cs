/*
 * Gives code access to the big madness icon's sprite, hero sprite and label, with each property
 * reading and writing its component directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class MadnessIconBigUI : MonoBehaviour
{
    [SerializeField]
    Image icon;

    [SerializeField]
    Image heroIcon;

    [SerializeField]
    Text text;

    public Sprite Icon
    {
        get { return icon.sprite; }
        set { icon.sprite = value; }
    }

    public Sprite HeroIcon
    {
        get { return heroIcon.sprite; }
        set { heroIcon.sprite = value; }
    }

    public string Text
    {
        get { return text.text; }
        set { text.text = value; }
    }
}
