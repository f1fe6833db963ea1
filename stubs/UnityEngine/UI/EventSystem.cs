// Stand-in for UnityEngine.EventSystems: the event system, pointer event data, the handler
// interfaces UI components implement, and UIBehaviour, the base of the UI components. No pointer
// is tracked here: nothing sends pointer events by itself and the pointer is over no object.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>The base of the UI components: a MonoBehaviour whose engine messages can be
    /// overridden.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        [SerializeField] private int m_DragThreshold = 10;
        [SerializeField] private bool m_SendNavigationEvents = true;

        /// <summary>The first enabled event system, or null.</summary>
        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[0] : null; }
        }

        /// <summary>How far, in pixels, a pointer moves before a drag starts.</summary>
        public int pixelDragThreshold
        {
            get { return m_DragThreshold; }
            set { m_DragThreshold = value; }
        }

        public bool sendNavigationEvents
        {
            get { return m_SendNavigationEvents; }
            set { m_SendNavigationEvents = value; }
        }

        /// <summary>True while SetSelectedGameObject runs.</summary>
        public bool alreadySelecting { get; private set; }

        public GameObject currentSelectedGameObject { get; private set; }

        protected override void OnEnable()
        {
            systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (alreadySelecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            alreadySelecting = true;
            currentSelectedGameObject = selected;
            alreadySelecting = false;
        }

        /// <summary>True when the pointer is over a UI object: the stand-in has no pointer.</summary>
        public bool IsPointerOverGameObject()
        {
            return false;
        }

        /// <summary>Adds the raycast targets at eventData.position, front first: the graphics whose
        /// rects hold the point and accept it, by their canvas' sorting order, then the later drawn
        /// (later in the hierarchy) first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            var drawOrder = new Dictionary<Transform, int>();
            foreach (GameObject root in EngineHost.Scene.Objects)
                if (root.transform.parent == null)
                    foreach (Transform t in root.transform.SelfAndDescendants())
                        drawOrder[t] = drawOrder.Count;

            var hits = new List<UI.Graphic>();
            foreach (UI.Graphic graphic in FindObjectsOfType<UI.Graphic>())
            {
                Canvas canvas = graphic.canvas;
                if (canvas == null || !graphic.IsActive() || !graphic.raycastTarget)
                    continue;
                Camera eventCamera = canvas.worldCamera;
                if (RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, eventData.position, eventCamera)
                    && graphic.Raycast(eventData.position, eventCamera))
                    hits.Add(graphic);
            }
            hits.Sort((a, b) => a.canvas.sortingOrder != b.canvas.sortingOrder
                ? b.canvas.sortingOrder.CompareTo(a.canvas.sortingOrder)
                : drawOrder[b.transform].CompareTo(drawOrder[a.transform]));
            foreach (UI.Graphic hit in hits)
                raycastResults.Add(new RaycastResult { gameObject = hit.gameObject });
        }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    /// <summary>An input module reading pointers; the stand-in has no pointer for it to read.</summary>
    public abstract class PointerInputModule : UIBehaviour
    {
    }

    public enum EventTriggerType
    {
        PointerEnter,
        PointerExit,
        PointerDown,
        PointerUp,
        PointerClick,
        BeginDrag,
        EndDrag,
    }

    /// <summary>Calls its entries' callbacks (persistent listeners, see UnityEvent) on the pointer
    /// events they name.</summary>
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IBeginDragHandler, IEndDragHandler
    {
        [Serializable]
        public class TriggerEvent : Events.UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] private List<Entry> m_Delegates = new List<Entry>();

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            Execute(EventTriggerType.PointerEnter, eventData);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            Execute(EventTriggerType.PointerExit, eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Execute(EventTriggerType.PointerClick, eventData);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            Execute(EventTriggerType.BeginDrag, eventData);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            Execute(EventTriggerType.EndDrag, eventData);
        }

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in m_Delegates)
                if (entry.eventID == id)
                    entry.callback.Invoke(eventData);
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }

        /// <summary>Makes the data ready for another event: it holds no per-event state here.</summary>
        public void Reset()
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public int pointerId { get; set; } = -1;

        public InputButton button { get; set; }

        public Vector2 position { get; set; }

        public Vector2 pressPosition { get; set; }

        public GameObject pointerEnter { get; set; }

        public GameObject pointerDrag { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IDropHandler : IEventSystemHandler
    {
        void OnDrop(PointerEventData eventData);
    }
}
