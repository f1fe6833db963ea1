/*
 * Gives localizeTarget the sprite listed for the current language in Awake, or the first entry when
 * the language has none. LocalizedImage fills the target from its own Image.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LocalizedAsset : MonoBehaviour
{
    [Serializable]
    public class LocalizedSprite
    {
        public LanguageCode language;
        public Sprite sprite;
    }

    public Image localizeTarget;

    [SerializeField]
    private List<LocalizedSprite> sprites;

    public virtual void Awake()
    {
        var localized = sprites.Find(s => s.language == Language.CurrentLanguage()) ?? sprites[0];
        localizeTarget.sprite = localized.sprite;
    }
}
