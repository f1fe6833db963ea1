/*
 * Builds paths relative to the folder that contains Unity's data folder.
 */
using UnityEngine;

public class PathUtils
{
    public static string GetPath(string path){
        return Application.dataPath + "/../"  + path;
    }

    public static string GetRootPath(){
        return Application.dataPath + "/../";
    }
}
