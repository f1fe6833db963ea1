// Stand-in for DOTween's shortcuts (ShortcutExtensions and the UI and audio modules): the tweens
// the game starts on UI graphics, canvas groups, audio sources, materials, lights and transforms,
// and DOKill.
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float start = target.color.a;
                return p =>
                {
                    Color color = target.color;
                    color.a = start + (endValue - start) * p;
                    target.color = color;
                };
            });
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float start = target.alpha;
                return p => target.alpha = start + (endValue - start) * p;
            });
        }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float start = target.volume;
                return p => target.volume = start + (endValue - start) * p;
            });
        }

        /// <summary>Fades the alpha of the material's colour property of that name.</summary>
        public static Tweener DOFade(this Material target, float endValue, string property, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float start = target.GetColor(property).a;
                return p =>
                {
                    Color color = target.GetColor(property);
                    color.a = start + (endValue - start) * p;
                    target.SetColor(property, color);
                };
            });
        }

        public static Tweener DOIntensity(this Light target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float start = target.intensity;
                return p => target.intensity = start + (endValue - start) * p;
            });
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.position;
                return p => target.position = start + (endValue - start) * p;
            });
        }

        /// <summary>Moves along x alone; y and z stay free for other changes.</summary>
        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float start = target.position.x;
                return p =>
                {
                    Vector3 position = target.position;
                    position.x = start + (endValue - start) * p;
                    target.position = position;
                };
            });
        }

        /// <summary>Moves along y alone; x and z stay free for other changes.</summary>
        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float start = target.position.y;
                return p =>
                {
                    Vector3 position = target.position;
                    position.y = start + (endValue - start) * p;
                    target.position = position;
                };
            });
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.localPosition;
                return p => target.localPosition = start + (endValue - start) * p;
            });
        }

        /// <summary>Turns the shortest way to the rotation given as Euler angles.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Quaternion start = target.rotation;
                Quaternion end = Quaternion.Euler(endValue);
                return p => target.rotation = Quaternion.Lerp(start, end, p);
            });
        }

        /// <summary>Shakes the local position: vibrato shakes a second, each roughly opposite the
        /// last but turned by up to randomness degrees, shrinking from strength to nothing, then
        /// back at the start.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness, bool snapping)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.localPosition;
                int shakes = Math.Max(1, (int)Math.Round(vibrato * duration));
                var points = new Vector3[shakes + 2];
                points[0] = start;
                Vector3 direction = Vector3.up;
                for (int i = 1; i <= shakes; i++)
                {
                    var axis = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
                    direction = Quaternion.AngleAxis(Random.Range(-randomness, randomness), axis) * -direction;
                    points[i] = start + direction * (strength * (shakes + 1 - i) / shakes);
                }
                points[shakes + 1] = start;
                return p =>
                {
                    float segment = p * (shakes + 1);
                    int i = Mathf.Min((int)segment, shakes);
                    Vector3 position = points[i] + (points[i + 1] - points[i]) * (segment - i);
                    if (snapping)
                        position = new Vector3((float)Math.Round(position.x), (float)Math.Round(position.y), (float)Math.Round(position.z));
                    target.localPosition = position;
                };
            });
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector2 start = target.sizeDelta;
                return p => target.sizeDelta = start + (endValue - start) * p;
            });
        }

        /// <summary>Stops the tweens running on the target, first setting their end values when
        /// complete is true; returns how many there were.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenRunner.Kill(target, complete);
        }
    }
}
