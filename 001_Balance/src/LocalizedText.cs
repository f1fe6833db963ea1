/*
 * Sets the attached Text to the string Language.Get returns for keyValue, on Start and on each
 * enable, in the editor as well as in play.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
[ExecuteInEditMode]
public class LocalizedText : LocalizedThing {

	public string keyValue;

	/// <summary>
	/// Records the key last applied, so a changed keyValue can be detected; it is not serialized.
	/// </summary>
	[System.NonSerialized]
	private string cachedKeyValue;

	private void Start()
	{
		this.RefreshLocalization();
	}

    private void OnEnable()
    {
        RefreshLocalization();
    }

    private void Update()
    {
    }

    private void LocalizeUIText()
    {
        if (keyValue != cachedKeyValue) RefreshLocalization();
    }

    public override void RefreshLocalization()
    {
        cachedKeyValue = keyValue;
        var textAttachedComponent = GetComponent<Text>();

        textAttachedComponent.text = Language.Get(keyValue);
    }
}
