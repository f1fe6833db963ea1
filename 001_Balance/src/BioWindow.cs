/*
 * A modal that shows one character's biography, first perk and three speed or cooling ratings.
 * EnableBioWindow shows or hides the window. When the tutorial is not selected, it also pauses or
 * resumes the game panel. On opening it fills the window through Ctor and registers the window as
 * the panel's CurrentWindow, and on hiding it clears CurrentWindow. The close button, DoClose and
 * both back-button overrides all ask the game panel to show the bio window with null.
 */
using Balance;
using System;
using UniLinq;
using UnityEngine;
using UnityEngine.UI;

public class BioWindow : ControlModal
{
    [SerializeField] private CharacterSelectionSlot characterIcon;
    [SerializeField] private Text specialCaption;
    [SerializeField] private Text specialCaptionOnIcon;
    [SerializeField] private Text specialText;
    [SerializeField] private Text bioCaption;
    [SerializeField] private Text bioText;

    [SerializeField] private Image specialIcon;

    [SerializeField] private CharacterPerkBioUI runPerk;
    [SerializeField] private CharacterPerkBioUI walkPerk;
    [SerializeField] private CharacterPerkBioUI coldPerk;

    [SerializeField] private PerkUI perkUI;

    private CharacterDescription currentCharacter;

    protected override void Awake()
    {
        base.Awake();

        // Captions are localized once, in Awake. The inline special caption gets a ": " suffix,
        // and the copy shown on the icon does not.
        bioCaption.text = LC.T("Bio_caption");
        specialCaption.text = LC.T("Special_caption") + ": ";
        specialCaptionOnIcon.text = LC.T("Special_caption");
    }

    public void Ctor(CharacterDescription character)
    {
        // A null character leaves every field as it was, so opening with the default null argument
        // shows whatever was last filled in.
        if (character == null)
            return;

        // The description is wrapped to the per-string character limit that game settings give for
        // hieroglyph text.
        bioText.text = character.Description.WrapStringByLength(SingletonBalanceObject<GameSettings>.Instance.visual.maxCharsInStringsForHieroglyphs.maxCharsInDescriptionString, true);

        // Only the first perk is shown. With no perks, the special caption, icon and tooltip keep
        // their previous values.
        if (character.perks != null && character.perks.Any())
        {
            specialText.text = character.perks[0].Caption;
            specialIcon.sprite = character.perks[0].Icon;

            var toolTip = specialIcon.GetComponent<DescriptionToolTip>();
            if (toolTip != null)
            {
                toolTip.Text = character.perks[0].FullDescription;
            }
        }

        characterIcon.SetCharacter(character, true);

        // Each stat rating is drawn as lit pins by CharacterPerkBioUI, for example Medium lights
        // two.
        runPerk.Ctor(character.RunSpeedValue);
        walkPerk.Ctor(character.WalkSpeedValue);
        coldPerk.Ctor(character.CoolingRateValue);

        currentCharacter = character;

        // The stat tooltips are filled from localization keys on the character's baseStats. A
        // ratings widget without a DescriptionToolTip is skipped.
        InitStatsTooltip(currentCharacter);
    }

    private void InitStatsTooltip(CharacterDescription character)
    {
        var toolTip = runPerk.gameObject.GetComponent<DescriptionToolTip>();
        if (toolTip != null)
        {
            toolTip.Text = LC.T(character.baseStats.RunSpeedDescription);
        }

        toolTip = walkPerk.gameObject.GetComponent<DescriptionToolTip>();
        if (toolTip != null)
        {
            toolTip.Text = LC.T(character.baseStats.WalkSpeedDescription);
        }

        toolTip = coldPerk.gameObject.GetComponent<DescriptionToolTip>();
        if (toolTip != null)
        {
            toolTip.Text = LC.T(character.baseStats.CoolingRateDescription);
        }
    }

    public void EnableBioWindow(bool enable, CharacterDescription character = null)
    {
        gameObject.SetActive(enable);

        if (enable)
        {
            // Pause and unpause share the same tutorial check, so they stay paired across open and
            // close.
            if (!MainMenuScene.TutorialSelected)
            {
                GamePanel.SceneInstance.Pause(true);
            }

            Ctor(character);

            GamePanel.SceneInstance.CurrentWindow = GamePanel.SceneInstance.bioWindow;
        }
        else
        {
            if (!MainMenuScene.TutorialSelected)
            {
                GamePanel.SceneInstance.Pause(false);
            }

            GamePanel.SceneInstance.CurrentWindow = null;
        }
    }

    protected override void DoClose()
    {
        // The click sound plays before the shared close path runs.
        SoundManager.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);

        OnCloseButton();
    }

    public void OnCloseButton()
    {
        SceneObj<GamePanel>.SceneInstance.ShowBioWindow(null);
    }

    protected override Action OnBackButton(Transform parent)
    {
        // This returns the close handler rather than calling it. The parameterless overload below
        // closes at once and reports true.
        return OnCloseButton;
    }

    public override bool OnBackButton()
    {
        this.OnCloseButton();
        return true;
    }
}
