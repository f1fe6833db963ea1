/*
 * Tracks root Scene objects in a static list and switches which one is shown. Each Scene registers
 * itself and hides in Awake. The loader then names the newest entry with SetLatestSceneName and
 * shows it with EnableLatestScene, which first hides any other active scene. The active scene is
 * the first entry whose object is active, and it owns its own pool manager; a shared pool serves
 * when no scene is active. The Instantiate helpers parent clones under the active scene, so
 * destroying that scene takes them with it.
 */
using System.Collections.Generic;
using System.Linq;
using Balance;
using LogModuleConfigs;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Scene : MonoBehaviour
{
	class Log : LogModule<LogModuleConfigs.Application> {}

	private const string kScenePrefix = "Scene-";
	private string unitySceneName;

	private static SceneObjectsPoolManager commonPoolManager;
	private SceneObjectsPoolManager objectPoolManager;

	private static List<Scene> sceneList = new List<Scene>();

	private static Scene latestScene
	{
		get
		{
			// Destroyed Scenes compare equal to null through Unity's overloaded operator, so they
			// are pruned first. Latest means the last entry: the newest registered, or the one
			// moved to the end by TrySetAsLatestScene.
			sceneList.RemoveAll(s => !s);
			return sceneList.Count != 0 ? sceneList.Last() : null;
		}
	}

	public static Scene ActiveScene
	{
		get
		{
			sceneList.RemoveAll(s => !s);
			return sceneList.Find(s => s.gameObject.activeInHierarchy);
		}
	}

	public static bool HasActiveScene
	{
		get
		{
			return ActiveScene && ActiveScene.gameObject;
		}
	}

	public static string ActiveSceneName
	{
		get
		{
			// Expects the prefix added by SetLatestSceneName, e.g. "Scene-Menu" gives "Menu".
			return HasActiveScene ? ActiveScene.name.Remove(0, kScenePrefix.Length) : string.Empty;
		}
	}

	public static SceneObjectsPoolManager poolManager
	{
		get
		{
			if(ActiveScene)
			{
				return ActiveScene.objectPoolManager;
			}

			// Created lazily, so callers always get a pool even before any scene is active.
			if(commonPoolManager == null)
			{
				commonPoolManager = new SceneObjectsPoolManager();
			}

			return commonPoolManager;
		}
	}

	void Awake()
	{
		sceneList.Add(this);

		// Starts hidden, so a loaded scene stays invisible until EnableLatestScene runs.
		gameObject.SetActive(false);

		objectPoolManager = new SceneObjectsPoolManager();
	}

	public static void SetLatestSceneName(string sceneName)
	{
		if(!latestScene)
		{
			Log.e("Can't set name to latest scene (not found). Please add root Scene game object with all scene content (except Camera) and add Scene script to it.");
			return;
		}

		latestScene.unitySceneName = sceneName;
		latestScene.gameObject.name = string.Format("{0}{1}", kScenePrefix, sceneName);
	}

	public static void EnableLatestScene()
	{
		if(!latestScene)
		{
			Log.e("Can't enable latest scene (not found). Please add root Scene game object with all scene content (except Camera) and add Scene script to it.");
			return;
		}

		if(ActiveScene && latestScene != ActiveScene)
		{
			DisableActiveScene();
		}

		latestScene.gameObject.SetActive(true);
		latestScene.BroadcastMessage("OnSceneEnable", SendMessageOptions.DontRequireReceiver);
	}

	public static void DisableActiveScene()
	{
		if(!ActiveScene)
		{
			Log.e("Can't disable active scene (not found)");
			return;
		}

		ActiveScene.BroadcastMessage("OnSceneDisable", SendMessageOptions.DontRequireReceiver);
		ActiveScene.gameObject.SetActive(false);
	}

	public static bool TrySetAsLatestScene(string sceneName)
	{
		string unitySceneName = string.Format("{0}{1}", kScenePrefix, sceneName);

		if(ActiveScene && ActiveScene.name == unitySceneName)
		{
			Log.w("Trying to set already latest scene, do nothing: {0}", sceneName);
			return true;
		}

		// Swapping the match to the end makes it latestScene, so a following EnableLatestScene
		// shows it. Returns false when no registered scene has that name.
		for(int i = 0; i < sceneList.Count; ++i)
		{
			if(sceneList[i].name == unitySceneName)
			{
				Scene tmp = sceneList[i];
				sceneList[i] = sceneList[sceneList.Count - 1];
				sceneList[sceneList.Count - 1] = tmp;
				return true;
			}
		}

		return false;
	}

	public static void DestroyActiveScene()
	{
		if(!ActiveScene)
		{
			Log.e("Active scene not found");
			return;
		}

		Scene sceneToRemove = ActiveScene;
		sceneList.Remove(sceneToRemove);

		Object.Destroy(sceneToRemove.gameObject);

		// Only scenes named through SetLatestSceneName are unloaded. Their pool is cleared first
		// so it drops its references, and unused assets are released afterwards.
		string sceneNameToUnload = sceneToRemove.unitySceneName;
		if(!string.IsNullOrEmpty(sceneNameToUnload))
		{
			if(sceneToRemove.objectPoolManager != null)
			{
				sceneToRemove.objectPoolManager.Clear();
			}

			SceneManager.UnloadScene(sceneNameToUnload);

			Resources.UnloadUnusedAssets();
		}
	}

	public static T Instantiate<T>(AssetRef<T> assetRef) where T : Object
	{
		if(assetRef == null)
		{
			return null;
		}

		return Instantiate(assetRef.asset);
	}

	public static T Instantiate<T>(T original) where T : Object
	{
		T clone = Object.Instantiate(original);

		if(ActiveScene)
		{
			// The clone becomes a child of the active scene and is destroyed along with it.
			clone.GetGameObject().SetParent(Scene.ActiveScene);
		}

		return clone;
	}

	public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
	{
		var clone = Object.Instantiate(original, position, rotation);

		if(ActiveScene)
		{
			clone.GetGameObject().SetParent(Scene.ActiveScene);
		}

		return (T)clone;
	}
}
