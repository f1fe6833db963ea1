/*
 * Applies the saved player settings, waits one second of scaled time, then loads the scene named
 * by scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadSceneOnStart : MonoBehaviour
{
    public string scene;

    IEnumerator Start()
    {
        PlayerProfile.ApplyPlayerSettings();
        yield return new WaitForSeconds(1);
        LogModule<LogModuleConfigs.Global>.i("LoadSceneOnStart " + scene);
        SceneManager.LoadScene(scene);
    }
}
