using UnityEngine;
using System.Collections.Generic;
using System.Text;


#if UNITY_EDITOR
using UnityEditor;
using CharacterLockUtils;
#endif

public class CheckReferencesInAssets: MonoBehaviour
{
	public static StringBuilder sb;
	public static StringBuilder assetName;
	public static StringBuilder path;
	public static List<string> strings = new List<string>();

	public static string saveFilePath = "ReferencesInAllAssets.csv";
}
