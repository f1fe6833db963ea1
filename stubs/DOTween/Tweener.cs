// Stand-in for DOTween's tween (Tweener) and its engine: every tween runs on the frame loop, its
// value reaching the end value over the duration with DOTween's default ease (OutQuad), in
// scaled time unless SetUpdate(true) makes it run in unscaled time. The start value is read on
// the tween's first update, so a zero-length tween lands on its end value on the next frame.
// As in DOTween, the first tween creates a hidden game object whose component advances them all;
// a tween whose target is destroyed stops.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public sealed class Tweener
    {
        private readonly float duration;
        private readonly Func<Action<float>> begin;
        private Action<float> apply;
        private float elapsed;
        internal bool isIndependentUpdate;

        /// <param name="begin">Reads the start value and returns what sets the value at an eased
        /// progress from 0 to 1.</param>
        internal Tweener(Object target, float duration, Func<Action<float>> begin)
        {
            Target = target;
            this.duration = duration;
            this.begin = begin;
            TweenRunner.Add(this);
        }

        internal Object Target { get; }

        /// <summary>Advances the tween; false once it has ended or its target is gone.</summary>
        internal bool Update(float deltaTime)
        {
            if (Target == null)
                return false;
            elapsed += deltaTime;
            float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
            Set(t * (2f - t));
            return t < 1f;
        }

        internal void Complete()
        {
            if (Target != null)
                Set(1f);
        }

        private void Set(float progress)
        {
            if (apply == null)
                apply = begin();
            apply(progress);
        }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>With true the tween runs in unscaled time, so it goes on while time is
        /// paused.</summary>
        public static Tweener SetUpdate(this Tweener t, bool isIndependentUpdate)
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }
    }

    /// <summary>The hidden component that advances every tween once a frame.</summary>
    internal sealed class TweenRunner : MonoBehaviour
    {
        private static readonly List<Tweener> tweens = new List<Tweener>();
        private static TweenRunner instance;

        internal static void Add(Tweener tween)
        {
            if (instance == null)
            {
                tweens.Clear();
                var host = new GameObject("[DOTween]");
                DontDestroyOnLoad(host);
                instance = host.AddComponent<TweenRunner>();
            }
            tweens.Add(tween);
        }

        /// <summary>Stops the tweens of a target, first setting their end values when complete is
        /// true; returns how many there were.</summary>
        internal static int Kill(Object target, bool complete)
        {
            List<Tweener> killed = tweens.FindAll(t => t.Target == target);
            foreach (Tweener tween in killed)
            {
                if (complete)
                    tween.Complete();
                tweens.Remove(tween);
            }
            return killed.Count;
        }

        private void Update()
        {
            foreach (Tweener tween in tweens.ToArray())
                if (tweens.Contains(tween) && !tween.Update(tween.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime))
                    tweens.Remove(tween);
        }
    }
}
