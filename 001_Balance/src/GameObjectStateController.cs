/*
 * Runs a GameObject through a list of inspector-configured state objects. Assigning CurrentState
 * calls Exit on the old state and then Enter on the new one. SetState picks a state by name.
 * Optional interfaces add two more calls: IForceable lets a state skip ahead when SetState is
 * called with force, and IInterruptable lets it react when the controller is disabled. The nested
 * states play sounds, toggle objects, swap props bounds, fire animator triggers (optionally after
 * a delay), change transforms, spawn prefabs, or forward every call to child states. On enable,
 * the current state is re-entered, or the first configured state becomes current.
 */
using UnityEngine;
using FullInspector;
using System.Collections;
using System.Collections.Generic;
using UniLinq;
using DG.Tweening;

public class GameObjectStateController : BaseBehavior
{
    /// <summary>
    /// The first entry is the default entered on the first enable. Entries may be null; SetState
    /// logs them and skips them.
    /// </summary>
    [SerializeField]
    IState[] states;

    IState currentState;

    public IState CurrentState
    {
        get
        {
            return currentState;
        }

        // Reassigning the same state still calls Exit and then Enter on it. A null value leaves no
        // current state and calls no Enter.
        private set
        {
            if (currentState != null)
            {
                currentState.Exit(gameObject);
            }
            currentState = value;
            if (currentState != null)
            {
                currentState.Enter(gameObject);
            }
        }
    }

    void OnEnable()
    {
        // Re-enabling calls Enter again without a matching Exit, because OnDisable only
        // interrupts.
        if (CurrentState != null)
        {
            CurrentState.Enter(gameObject);
            return;
        }

        // If the first entry is null, nothing is entered, and the next enable tries the first
        // entry again.
        CurrentState = states.First();
    }

    void OnDisable()
    {
        // Only states implementing IInterruptable are told about the disable.
        var curr = CurrentState as IInterruptable;
        if (curr != null)
        {
            curr.Interrupt();
        }
    }

    public void SetState(string name, bool force = false)
    {
        if (states.Any(x => x == null))
        {
            LogModule<LogModuleConfigs.Global>.e("Some of states for object {0} is null", gameObject.name);
        }
        // Names must match exactly. When several states share a name, the first in array order
        // wins.
        IState state = states.FindAll(st => st != null).Find(x => x.Name == name);
        if (state == null)
        {
            // An unknown name leaves the current state untouched.
            LogModule<LogModuleConfigs.Global>.i("Can't find state {0} for object {1}", name, gameObject.name);
            return;
        }

        // Enter runs before Force, so a forceable state first starts normally and is then
        // fast-forwarded.
        CurrentState = state;
        var cur = CurrentState as IForceable;
        if (cur != null)
        {
            if (force)
            {
                cur.Force();
            }
        }
    }

    /// <summary>
    /// Enter and Exit receive the controller's own GameObject.
    /// </summary>
    public interface IState
    {
        string Name { get; }

        void Enter(GameObject obj);

        void Exit(GameObject obj);
    }

    interface IForceable
    {
        void Force();
    }

    interface IInterruptable
    {
        void Interrupt();
    }


#region States
    /// <summary>
    /// A state with no effects that can still be selected by its name, which defaults to
    /// "EmptyState".
    /// </summary>
    public class EmptyState : IState
    {
        [SerializeField]
        string stateName = "EmptyState";

        public string Name
        {
            get
            {
                return stateName;
            }
        }

        public void Enter(GameObject obj)
        {
        }

        public void Exit(GameObject obj)
        {
        }
    }

    public class SoundObjects : IState
    {
        [SerializeField]
        string stateName = string.Empty;

        bool isIdle;

        [SerializeField]
        SoundConfig onEnterSound;
        [SerializeField]
        SoundConfig activeStateSound;
        [SerializeField]
        SoundConfig onExitSound;

        [SerializeField]
        bool soundLoop = false;

        AudioSource source;

        public string Name
        {
            get
            {
                return stateName;
            }
        }

        /// <summary>
        /// Each Enter destroys the previous audio source object and creates a fresh 3D source on
        /// obj. If there is an enter sound, the duration its PlaySound returns is passed along with
        /// the active sound. Otherwise the active sound plays straight away. soundLoop applies only
        /// to the active sound.
        /// </summary>
        public void Enter(GameObject obj)
        {
            isIdle = false;


            if (source != null)
            {
                Destroy(source.gameObject);
            }

            source = AudioSourceCreator.Create3DAudioSource(obj);

            if (onEnterSound != null && onEnterSound.clips.Count > 0)
            {
                float duration = SoundManager.Instance.PlaySound(source, onEnterSound, false);
                if (activeStateSound != null && activeStateSound.clips.Count > 0)
                {
                    SoundManager.Instance.PlaySound(source, activeStateSound, duration, soundLoop);
                }
            }
            else if (activeStateSound != null && activeStateSound.clips.Count > 0)
            {
                SoundManager.Instance.PlaySound(source, activeStateSound, soundLoop);
            }
        }

        public void Exit(GameObject obj)
        {
            if (source != null)
            {
                if (onExitSound != null && onExitSound.clips.Count > 0)
                {
                    // Looping is turned off so the exit sound plays once. The source object is
                    // kept for the clip's length so the sound can finish, or destroyed at once
                    // when no clip is set.
                    source.loop = false;
                    SoundManager.Instance.PlaySound(source, onExitSound, false);
                    if (source.clip == null)
                        Destroy(source.gameObject);
                    else
                        Destroy(source.gameObject, source.clip.length);
                }
                else
                {
                    Destroy(source.gameObject);
                }
            }
        }
    }

	public class ActivateObjects : IState
	{
		[SerializeField]
		KeyValuePair<GameObject, bool>[] objects;
		[SerializeField]
		string stateName = string.Empty;

		bool isIdle;

		public string Name
		{
			get
			{
				return stateName;
			}
		}

		/// <summary>
		/// Sets each listed object's active flag to its paired bool. Exit restores nothing, so a
		/// later state must set the flags back.
		/// </summary>
		public void Enter(GameObject obj)
		{
			isIdle = false;
			for (int i = 0; i < objects.Length; ++i)
			{
				objects[i].Key.SetActive(objects[i].Value);
			}
		}

		public void Exit(GameObject obj)
		{
		}
	}

    public class ChangeBounds : IState
    {
        [SerializeField]
        BoxCollider bounds;

        [SerializeField]
        string stateName = string.Empty;

        bool isIdle;

        public string Name
        {
            get
            {
                return stateName;
            }
        }

        /// <summary>
        /// Passes this state's collider to the IProps on the controller's object. IProps.SetBounds
        /// ignores a collider that is already current. The bounds stay in place after Exit.
        /// </summary>
        public void Enter(GameObject obj)
        {
            var props = obj.GetComponent<IProps>();
            props.SetBounds(bounds);
        }

        public void Exit(GameObject obj)
        {
        }
    }

    public class PlayStopAnimation : IState, IForceable, IInterruptable
    {
        [SerializeField]
        protected Animator animator;
        [SerializeField]
        protected string triggerName;
        [SerializeField]
        string stateName = string.Empty;

        public string Name
        {
            get
            {
                return stateName;
            }
        }

        /// <summary>
        /// A non-null handle blocks further Force calls. The routine runs on the nearest IProps
        /// above the animator, not on this controller.
        /// </summary>
        Coroutine forceRoutine;
        IProps forceHost;

        public virtual void Enter(GameObject obj)
        {
            animator.SetTrigger(triggerName);
        }

        public void Exit(GameObject obj)
        {

        }

        public void Force()
        {
            if (animator.isInitialized && forceRoutine == null)
            {
                forceHost = animator.GetComponentInParent<IProps>();
                forceRoutine = forceHost.StartCoroutine(ForceAnimator());
            }
        }

        public virtual void Interrupt()
        {
            // The handle is only cleared when the host object is inactive and Unity has stopped the
            // routine.
            if (forceHost == null || !forceHost.gameObject.activeInHierarchy)
            {
                forceRoutine = null;
            }
        }

        /// <summary>
        /// Each pass jumps layer 0's current state to its end (normalizedTime 1). The loop stops
        /// once no trigger parameter is still set. Otherwise it waits for the end of the frame and
        /// for any layer-0 transition to finish, then repeats. This walks through trigger-driven
        /// states until the animator settles, and clears the handle on exit.
        /// </summary>
        IEnumerator ForceAnimator()
        {
            while (animator.isInitialized)
            {
                var triggers = animator.parameters.Where(param => param.type == AnimatorControllerParameterType.Trigger);
                var state = animator.GetCurrentAnimatorStateInfo(0);
                if (state.normalizedTime < 1f)
                {
                    animator.Play(state.fullPathHash, -1 , 1f);
                }
                // All() is true when the animator has no trigger parameters, so that case ends
                // after a single jump.
                if (triggers.All(t => animator.GetBool(t.name) == false))
                {
                    break;
                }

                yield return new WaitForEndOfFrame();
                yield return new WaitWhile(() => animator.IsInTransition(0));
            }

            forceRoutine = null;
        }

    }

    /// <summary>
    /// Fires the trigger only once a current character exists, plus a random delay between minTime
    /// and maxTime.
    /// </summary>
    public class PlayStopAnimDelay : PlayStopAnimation
    {
        [SerializeField]
        float minTime;
        [SerializeField]
        float maxTime;

        Coroutine triggerRoutine;

        public override void Enter(GameObject obj)
        {
            // An inactive object cannot run coroutines, so the trigger fires at once.
            if (!obj.activeInHierarchy)
            {
                base.Enter(obj);
                return;
            }
            var contr = obj.GetComponent<GameObjectStateController>();
            // Re-entering cancels a pending delayed trigger, so only the latest Enter fires.
            if (triggerRoutine != null)
            {
                contr.StopCoroutine(triggerRoutine);
            }
            triggerRoutine = contr.StartCoroutine(SetTrigger(obj));
        }

        public override void Interrupt()
        {
            base.Interrupt();
            // The handle is dropped without calling StopCoroutine.
            triggerRoutine = null;
        }

        IEnumerator SetTrigger(GameObject obj)
        {
            yield return new WaitWhile(() => InputController.CurrentCharacter == null);
            var time = R.game.world.Random.Range(minTime, maxTime);
            yield return new WaitForSeconds(time);
            base.Enter(obj);
            triggerRoutine = null;
        }
    }

    public class ChangeTransform : IState
    {
        enum TransformProperty
        {
            Position,
            Rotation,
            Scale
        }

        [SerializeField, Tooltip("Использовать ли относительное измнение?")]
        bool delta = false;
        [SerializeField, Tooltip("Можно менять позицию, вращение и масштаб объекта.")]
        TransformProperty property = TransformProperty.Position;
        [SerializeField, Tooltip("Объекты, для которых применить изменения.")]
        GameObject[] objects;
        [SerializeField, Tooltip("Новое значение (асболютное | относительное).")]
        Vector3 newProperty = Vector3.zero;
        [SerializeField, Tooltip("Имя состояния используется для перехода в состояние, например из тасок.")]
        string stateName = null;

        public string Name
        {
            get
            {
                return stateName;
            }
        }

        /// <summary>
        /// Works on local-space values. With delta, newProperty is added to the current value: a
        /// localPosition of (1,0,0) plus (0,2,0) gives (1,2,0), while without delta the result is
        /// (0,2,0). Rotation adds to the Euler angles as read back from the transform. Exit reverts
        /// nothing.
        /// </summary>
        public void Enter(GameObject obj)
        {
            foreach (var o in objects)
            {
                switch (property)
                {
                    case TransformProperty.Position:
                        o.transform.localPosition = !delta ? newProperty : o.transform.localPosition + newProperty;
                        break;
                    case TransformProperty.Rotation:
                        o.transform.localEulerAngles = !delta ? newProperty : o.transform.localEulerAngles + newProperty;
                        break;
                    case TransformProperty.Scale:
                        o.transform.localScale = !delta ? newProperty : o.transform.localScale + newProperty;
                        break;
                }
            }
        }

        public void Exit(GameObject obj)
        {
        }
    }

    public class InstantiatePrefab : IState, IForceable
    {
        [SerializeField]
        private string stateName = null;
        [SerializeField]
        private GameObject prefab = null;
        [SerializeField]
        private GameObject parent = null;
        [SerializeField]
        private Vector3 positionOffset = Vector3.zero;
        [SerializeField]
        private Vector3 rotationOffset = Vector3.zero;
        [SerializeField]
        private bool smoothAppearance = false;
        [SerializeField]
        [InspectorShowIf("smoothAppearance")]
        private float delayTime = 2;
        [SerializeField]
        [InspectorShowIf("smoothAppearance")]
        private float fadeTime = 2;


        /// <summary>
        /// instance holds the single spawned copy. coroutine is non-null only while a smooth
        /// appearance is pending. props is the host that runs that coroutine.
        /// </summary>
        private GameObject instance;
        private Coroutine coroutine;
        private IProps props;


        public string Name
        {
            get
            {
                return stateName;
            }
        }

        public void Enter(GameObject obj)
        {
            // Re-entering stops a pending appearance and replaces the previous copy.
            if (coroutine != null)
            {
                props.StopCoroutine(coroutine);
                coroutine = null;
            }
            if (instance != null)
            {
                Destroy(instance);
            }
            Instantiate();
            if (smoothAppearance)
            {
                // The appearance coroutine runs on the nearest IProps at or above obj.
                props = obj.GetComponentInParent<IProps>();
                coroutine = props.StartCoroutine(AppearanceRoutine());
            }
        }

        public void Exit(GameObject obj)
        {
            if (coroutine != null)
            {
                props.StopCoroutine(coroutine);
            }
            Destroy(instance);
        }

        /// <summary>
        /// Acts only while an appearance is pending. It then respawns the copy, which skips the
        /// hidden phase and shows the prefab as it is.
        /// </summary>
        public void Force()
        {
            if (coroutine == null)
            {
                return;
            }
            props.StopCoroutine(coroutine);
            Destroy(instance);
            Instantiate();
        }

        /// <summary>
        /// Offsets are local to the parent object.
        /// </summary>
        void Instantiate()
        {
            instance = GameObject.Instantiate(prefab);
            instance.transform.SetParent(parent);
            instance.transform.localPosition = positionOffset;
            instance.transform.localEulerAngles = rotationOffset;
        }

        /// <summary>
        /// Hides the copy by fading it to 0 instantly, deactivating its children and zeroing its
        /// scale. After delayTime it restores the scale and children, then fades back in over
        /// fadeTime.
        /// </summary>
        IEnumerator AppearanceRoutine()
        {
            instance.DOFade(0, 0);
            instance.SetActiveChildren(false);
            var scale = instance.transform.localScale;
            instance.transform.localScale = Vector3.zero;
            yield return new WaitForSeconds(delayTime);
            instance.transform.localScale = scale;
            instance.SetActiveChildren(true);
            instance.DOFade(1, fadeTime);
            coroutine = null;
        }
    }

    public class ComplexState : IState, IForceable, IInterruptable
    {
        [SerializeField]
        IState [] states;
        [SerializeField]
        string stateName = string.Empty;

        public string Name
        {
            get
            {
                return stateName;
            }
        }

        /// <summary>
        /// Enter and Exit run the child states in array order. Force and Interrupt reach only the
        /// children implementing those interfaces, and the controller always forwards both calls to
        /// this composite.
        /// </summary>
        public void Enter(GameObject obj)
        {
            for (int i = 0; i < states.Length; ++i)
                states[i].Enter(obj);
        }

        public void Exit(GameObject obj)
        {
            for (int i = 0; i < states.Length; ++i)
                states[i].Exit(obj);
        }

        public void Force()
        {
            states.OfType<IForceable>().ForEach(s => s.Force());
        }

        public void Interrupt()
        {
            states.OfType<IInterruptable>().ForEach(s => s.Interrupt());
        }
    }

#endregion
}
