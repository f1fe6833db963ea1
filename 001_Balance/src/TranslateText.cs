/*
 * Shows the text of LocalizationKey (through LC) in the attached Text, wrapped to wrapStringLength
 * characters per row when that is above zero; with wrapStringOnlyForHieroglyphs only CJK languages
 * are wrapped. Setting the key refreshes the text at once, and so does a language switch.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TranslateText : LocalizedThing
{
    [SerializeField]
    private string localizationKey;

    public int wrapStringLength;
    public bool wrapStringOnlyForHieroglyphs;

    public string LocalizationKey
    {
        get { return localizationKey; }
        set
        {
            localizationKey = value;
            RefreshLocalization();
        }
    }

    private void OnEnable()
    {
        RefreshLocalization();
    }

    public override void RefreshLocalization()
    {
        if (string.IsNullOrEmpty(localizationKey))
            return;

        var text = LC.T(localizationKey);
        GetComponent<Text>().text = wrapStringLength > 0 ? text.WrapStringByLength(wrapStringLength, wrapStringOnlyForHieroglyphs) : text;
    }
}
