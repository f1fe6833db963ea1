/*
 * Each frame after animation, replaces every child SpriteRenderer's sprite with the same-named
 * sprite from Resources "Characters/" + spriteSheetName, keeping the current sprite when none
 * matches.
 */
using UnityEngine;

public class ReSkinAnimation : MonoBehaviour {
    public string spriteSheetName;

    void LateUpdate () {
        Sprite[] sprites = Resources.LoadAll<Sprite> ("Characters/" + spriteSheetName);
        foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer> ()) {
            string spriteName = spriteRenderer.sprite.name;
            Sprite sprite = System.Array.Find (sprites, (item) => item.name == spriteName);
            if (sprite) {
                spriteRenderer.sprite = sprite;
            }
        }
    }
}
