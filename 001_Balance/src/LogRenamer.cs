/*
 * On quit, copies output_log.txt from the data folder into the release log's folder, named with
 * that log's timestamp so the two files pair up.
 */
using System.IO;
using UnityEngine;

public class LogRenamer : SingletonComponent<LogRenamer> {
    protected override void AwakeSingleton() {
    }
    
    void OnApplicationQuit() {
        string filePath = Path.Combine(Application.dataPath, "output_log.txt");
        if (File.Exists(filePath))
        {
            string path = Path.Combine(SingletonComponent<DistrustReleaseLog>.Instance.LogPath, "output_log_" + SingletonComponent<DistrustReleaseLog>.Instance.Timestamp + ".txt");
            File.Copy(filePath, path);
        }  
    }
}
