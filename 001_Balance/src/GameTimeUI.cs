/*
 * Writes the in-game day and time into a Text every frame, either as "3d 07:05" or as "3 DAY 7
 * HOUR".
 */
using UnityEngine;
using UnityEngine.UI;

public class GameTimeUI : MonoBehaviour
{
    [SerializeField]
    Text time;

    TimeController timeController;

    [SerializeField]
    bool withMinutes;

    void Start()
    {
        timeController = FindObjectOfType<TimeController>();
    }

    void Update()
    {
        if (timeController != null)
        {
            var inGameTime = timeController.InGameTime;
            if (withMinutes)
            {
                // Days count from zero, so the first day is shown as 1.
                time.text = string.Format("{0}d {1:00}:{2:00}", inGameTime.Days + 1, inGameTime.Hours, inGameTime.Minutes);
            }
            else
            {
                time.text = (inGameTime.Days + 1) + " DAY " + inGameTime.Hours + " HOUR";
            }
        }
    }
}
