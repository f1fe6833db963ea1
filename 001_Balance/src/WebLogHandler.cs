/*
 * Holds two inspector settings: a server url and a log count limit.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class WebLogHandler : MonoBehaviour
{
    public string serverUrl;
    public int maxLogsCount = 100;
}
