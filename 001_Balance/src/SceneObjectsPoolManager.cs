/*
 * Pools clones of objects, keyed by the original's name plus its instance id, so two originals
 * with the same name keep separate lists. Get hands out a stored clone, reactivated and moved
 * under the active scene. When the list is empty, Get makes a new clone through Scene.Instantiate
 * instead. Return resets a clone to match its original's children, components, sprites and
 * transforms, then hides it and stores it for the next Get with the same original.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;
using Profiler = UnityEngine.Profiling.Profiler;

public class SceneObjectsPoolManager
{
	class Log : LogModule<LogModuleConfigs.Application> {}

	private Dictionary<string, List<Object>> pool = new Dictionary<string, List<Object>>();

	public void Clear()
	{
		// Drops every list; the pooled objects themselves are not destroyed here.
		pool.Clear();
		pool = new Dictionary<string, List<Object>>();
	}

	public T Get<T>(T origin) where T : Object
	{
		if(origin == null)
		{
			return null;
		}

		Profiler.BeginSample("SceneObjectsPoolManager.Clone()");

		using(ProfilerSample.New("key"))
		{
			string key = origin.name + origin.GetInstanceID();

			if(!pool.ContainsKey(key))
			{
				pool[key] = new List<Object>();
			}
		}

		// Same key as above, e.g. "Bullet" with instance id -1234 gives "Bullet-1234".
		List<Object> objs = pool[origin.name + origin.GetInstanceID()];

		using(ProfilerSample.New("set"))
		{
			if(objs.Count == 0)
			{
				// The outer BeginSample needs a matching EndSample on each return path.
				Profiler.EndSample();
				var clone = Scene.Instantiate(origin);
				return clone;
			}

			Object obj = objs[0];

			objs.Remove(obj);

			GameObject go = obj.GetGameObject();
			go.SetActive(true);

			Scene scene = Scene.ActiveScene;
			if(scene)
			{
				go.SetParent(scene);
			}

			Profiler.EndSample();
			return obj as T;
		}
	}

	public void Return(Object origin, Object obj)
	{
		if(obj == null)
		{
			return;
		}

		if(origin == null)
		{
			Object.Destroy(obj);
			return;
		}
			
		string key = origin.name + origin.GetInstanceID();

		if(!pool.ContainsKey(key))
		{
			pool[key] = new List<Object>();
		}

		List<Object> objs = pool[key];
		obj.SetParent(Scene.ActiveScene);

		// Inactive children are included, and indexes are paired, so each clone must keep its
		// original's hierarchy and component order.
		Transform[] templateChild = origin.GetGameObject().GetComponentsInChildren<Transform>(true);
		Transform[] instantiateChild = obj.GetGameObject().GetComponentsInChildren<Transform>(true);

		for(int i = 0; i < templateChild.Length; ++i)
		{
			Transform instance = instantiateChild[i];
			Transform template = templateChild[i];

			Behaviour[] templates = template.gameObject.GetComponents<Behaviour>();
			Behaviour[] instances = instance.gameObject.GetComponents<Behaviour>();

			for(int j = 0; j < templates.Length; ++j)
			{
				// Turning it off first makes an already enabled behaviour on an active object run
				// OnDisable and OnEnable again.
				instances[j].enabled = false;
				instances[j].enabled = templates[j].enabled;
			}

			Renderer[] templateRenderers = template.gameObject.GetComponents<Renderer>();
			Renderer[] instanceRenderers = instance.gameObject.GetComponents<Renderer>();

			for(int k = 0; k < templateRenderers.Length; ++k)
			{
				instanceRenderers[k].enabled = templateRenderers[k].enabled;

				if(instanceRenderers[k] is SpriteRenderer)
				{
					SpriteRenderer spriteRenderer = instanceRenderers[k] as SpriteRenderer;
					SpriteRenderer templateRenderer = templateRenderers[k] as SpriteRenderer;

					spriteRenderer.sprite = templateRenderer.sprite;
					spriteRenderer.color = templateRenderer.color;
				}
			}

			instance.gameObject.SetActive(template.gameObject.activeSelf);

			instance.transform.position = template.transform.position;
			instance.transform.localScale = template.transform.localScale;
			instance.transform.rotation = template.transform.rotation;
		}

		// The hidden clone waits in the list until Get reactivates it.
		obj.GetGameObject().SetActive(false);

		objs.Add(obj);
	}
}
