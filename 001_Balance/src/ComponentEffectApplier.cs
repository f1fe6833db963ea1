/*
 * Grafts the components of effect prefabs onto targetGameObject for as long as Enable is true.
 * Each added description becomes an EffectInfo. Applying one copies the prefab's components,
 * except Camera, Transform and AudioListener, onto the target and switches off the target's
 * enabled behaviours of the same types. Unapplying destroys the copies and switches those
 * behaviours back on. Effects stay in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ComponentEffectApplier
{
	class EffectInfo
	{
		[SerializeField]
		public ComponentEffectDescription source;
		[SerializeField]
		ComponentEffectApplier applier;

		List<Component> components = new List<Component>();
		List<Behaviour> disabled = new List<Behaviour>();

		public EffectInfo(ComponentEffectDescription src, ComponentEffectApplier a)
		{
			this.source = src;
			this.applier = a;
		}

		public void Apply()
		{
			var destination = applier.targetGameObject;
			// Clears the copies from any earlier Apply first, so applying twice does not stack
			// duplicates.
			Unapply();
			components = new List<Component>();
			source.prefab.asset.gameObject.GetComponents(components);
			components = components.Where(c => !(c is Camera || c is Transform || c is AudioListener)).ToList();
			disabled = new List<Behaviour>();
			// Each component type is handled once, so a prefab with two behaviours of one type
			// disables the target's matching behaviours a single time.
			foreach (var c in components.DistinctBy(c => c.GetType()))
			{
				if (c is Behaviour)
				{
					var all = destination.GetComponents(c.GetType()).Select(c2 => c2 as Behaviour);
					all = all.Where(c2 => c2.enabled).ToList();
					foreach (var c2 in all)
					{
						c2.enabled = false;
					}
					disabled.AddRange(all.ToList());
				}
			}
			components = components.ConvertAll(c => destination.CopyComponentFrom(c));
		}

		public void Unapply()
		{
			if (components != null)
			{
                components.ForEach(c => UnityEngine.Object.Destroy(c));
				components.Clear();
			}
			if (disabled != null)
			{
				disabled.ForEach(c => c.enabled = true);
				disabled.Clear();
			}
		}
	}

	[NonSerialized]
	public GameObject targetGameObject;

	bool enabled;

	[SerializeField]
	List<EffectInfo> effects = new List<EffectInfo>();

	public bool Enable
	{
		get
		{
			return enabled;
		}
		set
		{
			if (enabled == value || effects == null)
				return;
			enabled = value;
			if (enabled)
				foreach (var e in effects)
					e.Apply();
			else
				foreach (var e in effects)
					e.Unapply();
		}
	}

	public void Add(ComponentEffectDescription effectSource)
	{
		if (effects == null)
			return;

		// A description that is already present is ignored.
		if (effects.Any(e => e.source == effectSource))
			return;
		var effectInfo = new EffectInfo(effectSource, this);
		effects.Add(effectInfo);
		if (enabled)
			effectInfo.Apply();
	}

	public void Remove(ComponentEffectDescription effectSource)
	{
		if (effects == null)
			return;

		var idx = effects.FindIndex(e => e.source == effectSource);
		if (idx < 0)
			return;
		// A later effect may have disabled copies made by this one, so effects are unwound newest
		// first and reapplied afterwards. This keeps every disabled list accurate.
		if (enabled)
			for (int i = effects.Count - 1; i >= idx; --i)
				effects[i].Unapply();

		effects.RemoveAt(idx);

		if (enabled)
			for (int i = idx; i < effects.Count; ++i)
				effects[i].Apply();
	}
}
