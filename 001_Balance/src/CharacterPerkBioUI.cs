/*
 * Draws a Low, Medium or High stat rating as a row of pinsCount pins, with the first 1, 2 or 3
 * pins lit. Any other value lights none. Each call destroys the old pins and builds the row again.
 */
using Balance;
using UnityEngine;

public class CharacterPerkBioUI : MonoBehaviour 
{
    [SerializeField] private GameObject pinContainer;
    [SerializeField] private int pinsCount;
    [SerializeField] private PerkPinUI pinPrefab;

    public void Ctor(CharacterStatValue statValue)
    {
        pinContainer.transform.DestroyAllChildren();

        var activePinsCount = 0;

        switch (statValue)
        {
            case CharacterStatValue.Low:
                activePinsCount = 1;
                break;
            
            case CharacterStatValue.Medium:
                activePinsCount = 2;
                break;
            
            case CharacterStatValue.High:
                activePinsCount = 3;
                break;
        }

        for (int i = 0; i < pinsCount; i++)
        {
            // For example, with pinsCount 3 and Medium, pins 0 and 1 are lit and pin 2 is not. If
            // pinsCount is smaller than the rating, the extra lit pins are not drawn.
            bool isActive = i < activePinsCount;

            var pin = Instantiate(pinPrefab);
            pin.transform.SetParent(pinContainer);
            // Position and scale are reset so each pin sits at the container origin at unit scale,
            // whatever the prefab holds.
            pin.transform.localPosition = Vector3.zero;
            pin.transform.localScale = Vector3.one;
            pin.Enable(isActive);
        }
    }
}
