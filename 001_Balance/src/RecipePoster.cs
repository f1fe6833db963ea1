/*
 * Lore window filling its label and description from localised keys, with description placeholders
 * taken from the zone password.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RecipePoster : LoreWindowUI
{
    [SerializeField]
    private Text label;
    [SerializeField]
    private Text description;

    [SerializeField]
    private string textLabel;
    [SerializeField]
    private string textDescription;
    [SerializeField]
    private string prefixValue;

    protected override void Awake()
    {
        base.Awake();

        label.text = LC.T(textLabel);

        var str = LC.T(textDescription);
        AddValuesToText(ref str);

        description.text = str;
    }

    /// <summary>
    /// Finds the single PropsInterfaceUI, inactive ones included, for the current zone; Single
    /// throws when none or several match. Each symbol becomes the key prefixValue plus symbol, so
    /// symbols 4 and 7 fill {0} and {1}.
    /// </summary>
    private void AddValuesToText(ref string text)
    {
        var password = Resources.FindObjectsOfTypeAll<PropsInterfaceUI>().Single(recipe => recipe.CurrentZone == R.game.world.CurrentZone).Password;

        var values = password.Select((symbol) => LC.T(prefixValue + symbol));

        text = string.Format(text, values.ToArray());
    }
}
