/*
 * After a dungeon is built, this scene component loads each scene named by a "PredefinedScene"
 * marker additively and places a prefab for each "PredefinedObject" marker. It then starts a
 * coroutine that waits for every scene load to finish before it initializes the prop instantiators
 * and refreshes prop state indicators. The list of pending loads is the state shared between the
 * build callback and the coroutine.
 */
using UnityEngine;
using DungeonArchitect;
using System.Collections;
using Debug = UnityEngine.Debug;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

public class ArcticBasePostBuilder : DungeonEventListener
{
    /// <summary>
    /// Collects every additive load started in OnPostDungeonBuild; the coroutine polls this list
    /// until each entry reports isDone.
    /// </summary>
    private List<AsyncOperation> sceneLoadings = new List<AsyncOperation>();

    [SerializeField]
    List<GameObject> predfinedObjects;

    public override void OnPostDungeonBuild(Dungeon dungeon, IDungeonModel model)
    {
        foreach (var m in dungeon.Markers.FindAll(x => x.SocketType.StartsWith("PredefinedScene")))
        {
            // The scene name is the socket type with the prefix removed, so a marker
            // "PredefinedSceneLab" loads scene "Lab".
            sceneLoadings.Add(SceneManager.LoadSceneAsync(m.SocketType.Replace("PredefinedScene", string.Empty), LoadSceneMode.Additive));
        }
        if(predfinedObjects != null)
        {
            foreach (var m in dungeon.Markers.FindAll(x => x.SocketType.StartsWith("PredefinedObject")))
            {
                // Prefabs are matched by the full socket type, prefix included; a marker with no
                // matching prefab is skipped.
                var prefab = predfinedObjects.Find(x => x.name == m.SocketType);
                if(prefab)
                {
                    var go = GameObject.Instantiate(prefab);
                    go.SetParent(m.parent);
                    go.name = m.SocketType;
                }
            }
        }
        StartCoroutine(InitPredefinedCommonPropsInstantiator());
    }

    IEnumerator InitPredefinedCommonPropsInstantiator()
    {
        // Waits one frame per pass until all loads are done, so objects in the newly loaded scenes
        // can be found below.
        while(sceneLoadings.Any(x => !x.isDone))
        {
            yield return null;
        }

        var predefinedProps = FindObjectsOfType<PredefinedCommonPropsInstantiator>();

        if (predefinedProps.Length == 0)
            LogModule<LogModuleConfigs.Global>.i("[ArcticBasePostBuilder] no predefined props");

        foreach (var p in predefinedProps)
            p.Init();

        // FindObjectsOfTypeAll also returns inactive objects and assets; the isLoaded filter keeps
        // only objects living in loaded scenes.
        var propsStateIndictators = Resources.FindObjectsOfTypeAll<PropsStateIndicator>().Where(obj => obj.gameObject.scene.isLoaded);
        foreach (var p in propsStateIndictators)
            p.UpdateState();

        LogModule<LogModuleConfigs.Global>.w("PredefinedCommonPropsInstantiator initialized: {0}. PropsStateIndicator initialized: {1}.", predefinedProps.Count(), propsStateIndictators.Count());
    }
}
