// Stand-in for UnityEngine.Transform: the hierarchy of game objects (parent, children, lookup).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public Transform root
        {
            get { return parentTransform == null ? this : parentTransform.root; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public int GetSiblingIndex()
        {
            // A transform without a parent always answers 0 here. Unity gives its index among the
            // scene's root objects.
            return parentTransform == null ? 0 : parentTransform.children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            // Reordering a transform without a parent does nothing here. Unity moves it among the
            // scene's root objects.
            if (parentTransform == null)
                return;
            List<Transform> siblings = parentTransform.children;
            siblings.Remove(this);
            siblings.Insert(System.Math.Max(0, System.Math.Min(index, siblings.Count)), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform)
                return;
            BeforeReparent(worldPositionStays);
            // A RectTransform's placement is its anchored position, so that is what stays.
            Vector2? anchored = !worldPositionStays && this is RectTransform rect ? rect.anchoredPosition : (Vector2?)null;
            bool wasActive = gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            parentTransform?.children.Add(this);
            EngineHost.Scene.ParentChanged(gameObject);
            AfterReparent(worldPositionStays);
            if (anchored.HasValue)
                ((RectTransform)this).anchoredPosition = anchored.Value;
            if (wasActive != gameObject.activeInHierarchy)
                EngineHost.Scene.ActivationChanged(gameObject, !wasActive);
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parentTransform)
                if (t == other)
                    return true;
            return false;
        }

        /// <summary>Finds a child by name, or by a path of names separated by '/'.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                if (next == null)
                    return null;
                current = next;
            }
            return current;
        }

        public Transform FindChild(string path)
        {
            return Find(path);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        internal void DetachFromParent()
        {
            parentTransform?.children.Remove(this);
            parentTransform = null;
        }

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in children.ToArray())
                foreach (Transform t in child.SelfAndDescendants())
                    yield return t;
        }

        partial void BeforeReparent(bool worldPositionStays);

        partial void AfterReparent(bool worldPositionStays);
    }
}
