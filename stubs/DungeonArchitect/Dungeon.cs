// Stand-in for Dungeon Architect's Dungeon, DungeonBuilder, DungeonEventListener, marker
// (PropSocket) and scene data, as the game's modified fork of it has them. Build runs the
// builder on the frame loop: the builder lays out the dungeon (BuildDungeon), the dungeon waits
// for the builder's generateCoroutine, then the builder emits its markers and the listeners on
// the dungeon's game object hear OnPostDungeonBuild. ReapplyTheme re-emits the markers of the
// layout the model holds and tells the listeners again. The theme's art is not spawned; a marker
// whose model is an IGameObjectPropInstantiator gets the object that model creates, placed at the
// marker under the marker's parent, or under the dungeon's object when the marker names none.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DungeonArchitect
{
    public abstract class Dungeon : MonoBehaviour
    {
        private DungeonBuilder builder;

        /// <summary>The running build, or the reapplied theme the subclass started.</summary>
        public Coroutine buildCoroutine;

        public abstract IDungeonModel ActiveModel { get; }

        public abstract IDungeonConfig Config { get; }

        /// <summary>The builder component beside the dungeon.</summary>
        public DungeonBuilder dungeonBuilder
        {
            get
            {
                if (builder == null)
                    builder = GetComponent<DungeonBuilder>();
                return builder;
            }
        }

        /// <summary>The markers the builder emitted for the current layout.</summary>
        public List<PropSocket> Markers
        {
            get { return dungeonBuilder.markers; }
        }

        public abstract void PrintInfo();

        public void Build()
        {
            buildCoroutine = StartCoroutine(BuildRoutine());
        }

        public Coroutine ReapplyTheme()
        {
            return StartCoroutine(ApplyTheme());
        }

        private IEnumerator BuildRoutine()
        {
            dungeonBuilder.BuildDungeon(Config, ActiveModel);
            yield return dungeonBuilder.generateCoroutine;
            yield return ReapplyTheme();
        }

        private IEnumerator ApplyTheme()
        {
            dungeonBuilder.EmitMarkers();
            foreach (PropSocket marker in Markers)
            {
                GameObject spawned = (marker.model as IGameObjectPropInstantiator)?.CreateInstance();
                if (spawned == null)
                    continue;
                Matrix4x4 m = marker.Transform;
                spawned.transform.SetParent(marker.parent != null ? marker.parent.transform : transform, false);
                spawned.transform.localPosition = new Vector3(m.m03, m.m13, m.m23);
                spawned.transform.localRotation = Quaternion.LookRotation(new Vector3(m.m02, m.m12, m.m22), new Vector3(m.m01, m.m11, m.m21));
            }
            IDungeonModel model = ActiveModel;
            foreach (DungeonEventListener listener in GetComponents<DungeonEventListener>())
                listener.OnPostDungeonBuild(this, model);
            yield break;
        }
    }

    public class DungeonBuilder : MonoBehaviour
    {
        internal readonly List<PropSocket> markers = new List<PropSocket>();

        /// <summary>Set by a builder while its generation runs on the frame loop; the dungeon
        /// waits for it before the markers are emitted.</summary>
        protected internal Coroutine generateCoroutine;

        /// <summary>Lays out a new dungeon: the layout is the subclass's; the base drops the
        /// markers of the previous one.</summary>
        public virtual void BuildDungeon(IDungeonConfig config, IDungeonModel model)
        {
            markers.Clear();
        }

        /// <summary>Emits the markers of the layout; the base starts an empty list.</summary>
        public virtual void EmitMarkers()
        {
            markers.Clear();
        }

        protected void EmitMarker(string socketType, Matrix4x4 transform, IntVector gridPosition, int cellId, object model = null, GameObject parent = null)
        {
            markers.Add(new PropSocket
            {
                SocketType = socketType,
                Transform = transform,
                gridPosition = gridPosition,
                cellId = cellId,
                model = model,
                parent = parent,
            });
        }
    }

    /// <summary>Hears the dungeon it sits beside.</summary>
    public class DungeonEventListener : MonoBehaviour
    {
        public virtual void OnPostDungeonBuild(Dungeon dungeon, IDungeonModel model)
        {
        }
    }

    /// <summary>A marker: a named place in the layout, the model object it stands for, and the
    /// game object its spawned objects go under.</summary>
    public class PropSocket
    {
        public string SocketType;
        public Matrix4x4 Transform;
        public IntVector gridPosition;
        public int cellId;
        public object model;
        public GameObject parent;
    }

    /// <summary>On an object spawned for a marker: the model object of that marker.</summary>
    public class DungeonSceneProviderData : MonoBehaviour
    {
        public object model;
    }

    public class DungeonToolData : ScriptableObject
    {
    }
}
