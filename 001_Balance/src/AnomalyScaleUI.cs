/*
 * Each frame shows the current zone's anomaly percentage in this object's Text, doing nothing
 * while no zone is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnomalyScaleUI : MonoBehaviour 
{

	void Start () 
    {

	}

	void Update () 
    {
        if (R.game.world.CurrentZone == null) return;
        Text anomaly = gameObject.GetComponent<Text>();
        anomaly.text = "Zone Anomality: " + R.game.world.CurrentZone.Anomaly.Value + "%";
	}

}
