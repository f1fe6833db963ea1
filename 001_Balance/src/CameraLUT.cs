using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using BlackfireStudio;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Switches the colour lookup texture when the current zone changes, indexed by the zone's position
/// in ZoneEntities.
/// </summary>
public class CameraLUT : MonoBehaviour
{
    ColorCorrectionLookup lut;
    public Texture2D[] zoneLUT;
    int currentZone = -2;

    void Awake()
    {
        lut = GetComponent<ColorCorrectionLookup>();
        // Starts at a value no zone index matches, so the first Update applies the current zone's
        // texture.
        currentZone = -2;
    }

    void Update()
    {
        int z = R.game.world.ZoneEntities.IndexOf(R.game.world.CurrentZone);
        if (currentZone != z)
        {
            // A zone not found (-1) or past the array falls back to the identity lookup.
            var t = zoneLUT.ElementAtOrDefault(z);
            if (t == null)
            {
                lut.SetIdentityLut();
            }
            else
            {
                lut.Convert(t, t.name);
            }
            currentZone = z;
        }
    }
}
