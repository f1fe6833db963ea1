/*
 * Fills the character biography panel from a CharacterDescription: localized caption and
 * description keys, the first perk's icon and tooltip, three speed or cooling stat widgets with
 * translated tooltips, and a grid of starting items with amount badges. Ctor is the only entry
 * point. It stores the character so FillStartInventory can read it, and at the end scrolls the
 * panel back to the top.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BioStartWindowUI : MonoBehaviour
{
    [SerializeField]
    private Image characterIcon;
    [SerializeField]
    private Image specialIcon;
    [SerializeField]
    private TranslateText bioCaption;
    [SerializeField]
    private TranslateText bioText;
    [SerializeField]
    private CharacterPerkBioUI runPerk;
    [SerializeField]
    private CharacterPerkBioUI walkPerk;
    [SerializeField]
    private CharacterPerkBioUI coldPerk;
    [SerializeField]
    private ItemImage ItemImagePrefab;
    [SerializeField]
    private Image[] ItemPlaces;
    [SerializeField]
    private Image[] AmountPlaces;
    private Balance.CharacterDescription currentCharacter;

    /// <summary>
    /// A null character returns before anything is touched, so the panel keeps showing whatever it
    /// showed before.
    /// </summary>
    public void Ctor(Balance.CharacterDescription character)
    {

        if (character == null)
        {
            return;
        }

			
        // Keys are built from the asset name; for example, a character named scout gives
        // scout_caption and scout_description.
        bioCaption.LocalizationKey = character.name + "_caption";
        bioText.wrapStringLength = B.gameSettings.visual.maxCharsInStringsForHieroglyphs.maxCharsInDescriptionString;
        bioText.wrapStringOnlyForHieroglyphs = true;
        bioText.LocalizationKey = character.name + "_description";

        // Only the first perk is shown. With no perks, the special icon and its tooltip keep their
        // previous values.
        if (character.perks != null && character.perks.Any())
        {
            specialIcon.sprite = character.perks[0].Icon;
            var dTooltip = specialIcon.GetComponent<UniversalTooltip>();

            if (dTooltip != null)
            {
                dTooltip.textKey = character.perks[0].FullDescription;
            }
        }
        characterIcon.sprite = (Sprite)character.icon;
        runPerk.Ctor(character.RunSpeedValue);
        walkPerk.Ctor(character.WalkSpeedValue);
        coldPerk.Ctor(character.CoolingRateValue);
        // Must be stored before FillStartInventory runs, since that method reads currentCharacter
        // instead of taking a parameter.
        currentCharacter = character;
        InitStatsTooltip(currentCharacter);
        FillStartInventory();

        var scroller = gameObject.GetComponentInChildren<UnityEngine.UI.ScrollRect>();
        if (scroller != null)
        {
            // ScrollRect's normalized value 1 is the top, so each new character opens scrolled up.
            scroller.verticalNormalizedPosition = 1f;
        }
    }

    /// <summary>
    /// Unlike the item and perk tooltips, these receive text that has already gone through LC.T.
    /// </summary>
    private void InitStatsTooltip(Balance.CharacterDescription character)
    {
        var dTooltip = runPerk.gameObject.GetComponent<UniversalTooltip>();
        if (dTooltip != null)
        {
            dTooltip.textKey = LC.T(character.baseStats.RunSpeedDescription);
        }

        dTooltip = walkPerk.gameObject.GetComponent<UniversalTooltip>();
        if (dTooltip != null)
        {
            dTooltip.textKey = LC.T(character.baseStats.WalkSpeedDescription);
        }

        dTooltip = coldPerk.gameObject.GetComponent<UniversalTooltip>();
        if (dTooltip != null)
        {
            dTooltip.textKey = LC.T(character.baseStats.CoolingRateDescription);
        }
    }

    /// <summary>
    /// ItemPlaces and AmountPlaces are indexed in parallel, so AmountPlaces needs at least as many
    /// entries; start items past the last place are not shown. Example: two start items and four
    /// places fill places 0 and 1, and hide places 2 and 3 together with their badges.
    /// </summary>
    private void FillStartInventory()
    {
        int i = 0;
        foreach (Image place in ItemPlaces)
        {
            if (currentCharacter.startItems.Count() > i)
            {
                place.sprite = currentCharacter.startItems[i].item.Icon;
                // An amount of 3 shows the badge as x3; an amount of 1 hides the badge.
                if (currentCharacter.startItems[i].amount > 1)
                {
                    AmountPlaces[i].SetActive(true);
                    AmountPlaces[i].GetComponentInChildren<Text>().text = 'x' + currentCharacter.startItems[i].amount.ToString();
                }
                else
                {
                    AmountPlaces[i].SetActive(false);
                }

                var dTooltip = place.gameObject.GetComponent<UniversalTooltip>();
                if (dTooltip != null)
                {
                    dTooltip.textKey = currentCharacter.startItems[i].item.FullDescription;
                }
                place.SetActive(true);
            }
            else
            {
                place.SetActive(false);
                AmountPlaces[i].SetActive(false);
            }
            i++;
        }
    }
}
