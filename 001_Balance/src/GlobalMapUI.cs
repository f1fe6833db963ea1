/*
 * Builds one marker per zone on the world map once, then restyles them each time the map is shown.
 * Tutorial mode shows only the first two markers. Otherwise each marker is matched by index
 * against the world's zone list: markers before the current zone are passed, markers after it are
 * unopened, and the last marker is always final.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalMapUI : MonoBehaviour
{
    public GameObject zoneContent;

    public ZonePointUI zonePoint;

    List<ZonePointUI> zones = new List<ZonePointUI>();

    void Awake()
    {
        for (int i = 0; i < B.gameSettings.zonesCount; i++)
        {
            var newZonePoint = Instantiate(zonePoint);
            newZonePoint.transform.SetParent(zoneContent);
            newZonePoint.transform.localPosition = Vector3.zero;
            newZonePoint.text.text = LC.T("zone") + " " + (i + 1);
            zones.Add(newZonePoint);
        }
    }

    /// <summary>
    /// Runs on every show, so the markers follow the world's current progress.
    /// </summary>
    void OnEnable()
    {
        bool isCurrentFound = false;
        var gameZones = R.game.world.ZoneEntities;
        // The tutorial has a current start zone and a final second zone, and all later markers are
        // hidden. It returns before the loop, so those markers stay hidden until a non-tutorial
        // showing turns them back on.
        if (MainMenuScene.TutorialSelected)
        {
            if (zones.Count > 0)
            {
                zones[0].SetState(ZoneMapState.Current);
                isCurrentFound = true;

                zones[1].SetFinal(true);

                for (int i = 2; i < zones.Count; i++)
                {
                    zones[i].gameObject.SetActive(false);
                }
            }
            return;
        }

        // Example: 5 markers, 3 zones built, current zone at index 1 gives passed, current,
        // unopened, then two markers that are unopened and final.
        for (int i = 0; i < zones.Count; i++)
        {
            var zonePoint = zones[i];
            zonePoint.gameObject.SetActive(true);
            // When the current zone is the final one, every marker before the last is passed and
            // the last one is current.
            if (R.game.world.isCurrentZoneFinal)
            {
                if (i == B.gameSettings.zonesCount - 1)
                {
                    zonePoint.SetFinal(true);
                    zonePoint.SetState(ZoneMapState.Current);
                }
                else
                {
                    zonePoint.SetState(ZoneMapState.Passed);
                }
            }
            else if (i >= gameZones.Count || i == zones.Count - 1)
            {
                zonePoint.SetState(ZoneMapState.Unopened);
                zonePoint.SetFinal(true);
            }
            else if (R.game.world.CurrentZone == gameZones[i])
            {
                zonePoint.SetState(ZoneMapState.Current);
                isCurrentFound = true;
            }
            else if (isCurrentFound == true)
            {
                zonePoint.SetState(ZoneMapState.Unopened);
            }
            else
            {
                zonePoint.SetState(ZoneMapState.Passed);
            }
        }
    }
}
