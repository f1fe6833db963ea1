/*
 * Fills a character detail panel from a character description: name, bio, icon, first perk, start
 * inventory icons and localized section captions. Init must run before FillStartInventory is
 * useful, because Init stores the character that FillStartInventory reads.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CharacterSelectionDescription : MonoBehaviour
{
    [SerializeField] private Text characterName;
    [SerializeField] private Text characterBio;
    [SerializeField] private Image characterIcon;

    [SerializeField] private RectTransform stats;

    [SerializeField] private PerkUI perk;

    [SerializeField] private ItemImage ItemImagePrefab;

    [SerializeField] private Image[] ItemPlaces;

    private Text[] statTexts;

    private Balance.CharacterDescription currentCharacter;

    private Balance.CharactersPreset preset;

    [SerializeField] private Text startInventoryLabel;

    [SerializeField] private Text bioLabel;

    [SerializeField] private Text statsLabel;

    [SerializeField] private Text specialLabel;

    private string defaultBio = "Ahvro opjregj pogep. Rugeopwrg ifjop dgp ffrg.";

    public void Init(Balance.CharacterDescription character, Balance.CharactersPreset charactersPreset)
    {
        characterName.text = character.Caption;
        characterBio.text = character.Description;
        characterIcon.sprite = character.icon;
        currentCharacter = character;
        preset = charactersPreset;
        FillStartInventory();
        // Only the first perk is shown; a character with no perks hides the perk view.
        if (currentCharacter.perks != null && currentCharacter.perks.Length > 0)
        {
            perk.gameObject.SetActive(true);
            perk.Ctor(currentCharacter.perks[0]);
        }
        else
        {
            perk.gameObject.SetActive(false);
        }

        // Section captions are localized again on every Init.
        startInventoryLabel.text = LC.T("Start_Inventory_caption");
        bioLabel.text = LC.T("Bio_caption");
        statsLabel.text = LC.T("Stats_caption");
        specialLabel.text = LC.T("Special_caption");
    }

    /// <summary>
    /// Item place i shows start item i. With 2 start items and 4 places, the first two show icons
    /// and the other two are hidden; start items beyond the number of places are not shown.
    /// </summary>
    private void FillStartInventory()
    {
        int counter = 0;
        foreach (var itemPlace in ItemPlaces)
        {
            if (currentCharacter.startItems.Count() > counter)
            {
                itemPlace.sprite = currentCharacter.startItems[counter].item.Icon;
                itemPlace.SetActive(true);
            }
            else
                itemPlace.SetActive(false);

            counter++;
        }
    }
}
