/*
 * Marks a zone point on the map by showing only the images tied to the given state and tinting the
 * label with that state's color.
 */
using FullInspector;
using UnityEngine;
using UnityEngine.UI;

public class ZonePointUI : BaseBehavior
{
    private class ZoneState
    {
        public Image[] images;
        public Color color;
        public ZoneMapState state;
    }

    [SerializeField]
    private ZoneState[] states;
    [SerializeField]
    private GameObject finalZoneGameObject;
    public Text text;

    public void SetFinal(bool isFinal)
    {
        finalZoneGameObject.SetActive(isFinal);
    }

    public void SetState(ZoneMapState state)
    {
        foreach (var zoneState in states)
        {
            bool isActive = state == zoneState.state;
            foreach (var image in zoneState.images)
            {
                image.SetActive(isActive);
            }

            // With several entries for one state, the last one's color wins; with none, every
            // image is hidden and the color stays.
            if (isActive)
            {
                text.color = zoneState.color;
            }
        }
    }
}
