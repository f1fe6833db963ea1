/*
 * Fills a perk view from a Balance.Perk: the icon sprite and caption are set directly, while the
 * description, passed through LC.T, goes to the optional text field and to a DescriptionToolTip on
 * the icon, each only when present.
 */
using UnityEngine;
using UnityEngine.UI;

public class PerkUI : MonoBehaviour
{
    [SerializeField]
    Text perkCaption;

    [SerializeField]
    Text perkDescription;

    [SerializeField]
    Image perkIcon;

    public void Ctor(Balance.Perk perk)
    {
        perkIcon.sprite = perk.Icon;
        perkCaption.text = perk.Caption;

        if (perkDescription != null)
        {
            perkDescription.text = LC.T(perk.Description);
        }

        DescriptionToolTip desc = perkIcon.GetComponent<DescriptionToolTip>();

        if (desc != null)
        {
            desc.Text = LC.T(perk.Description);
        }
    }
}
