/*
 * Three holder interactions, each building a per-target instance whose Start, Cancel and Complete
 * drive the effect, and each returning null from CreateInstance when the holder is not the
 * expected entity type. KickHero halts the target's navigation agent and turns it back on when the
 * interaction ends; PropsParticles spawns a particle prefab on every mesh renderer of a prop and
 * destroys them at the end; DisappearHero plays kill effects facing the attacker and, on
 * completion, makes the target disappear. Start is expected first, since the later calls undo what
 * it set up.
 */
using System;

using UnityEngine;

namespace Balance {
    /// <summary>
    /// Взаимодействие с героем: остановить героя
    /// </summary>
    public class KickHero : IHolderInteraction {
        public class KickHeroAction : IHolderInteractionInstance {
            Character character;

            public KickHeroAction(Character character) {
                this.character = character;
            }

            /// <summary>
            /// Halts both the character's own movement and its agent, then disables the agent so
            /// nothing moves the character until Cancel or Complete enables it again.
            /// </summary>
            public void Start() {
                character.StopMoving();
                character.Agent.Stop();
                character.Agent.enabled = false;
            }

            public void Cancel() {
                // Cancel and Complete both restore the agent, so the hero moves again either way.
                // The agent is enabled first, as Resume is not allowed on a disabled agent.
                character.Agent.enabled = true;
                character.Agent.Resume();
            }

            public void Complete() {
                character.Agent.enabled = true;
                character.Agent.Resume();
            }
        }

        /// <summary>
        /// The subject argument is not used here: the instance only needs the holder's Character
        /// instance.
        /// </summary>
        public IHolderInteractionInstance CreateInstance(ITaskHolder holder, Character subject) {
            var character = holder as CharacterEntity;
            if (character == null) return null;
            return new KickHeroAction(character.Instance);
        }
    }

    /// <summary>
    /// Взаимодействие со взаимодействуемым объектом: накладывание партиклов
    /// </summary>
    public class PropsParticles : IHolderInteraction {
        /// <summary>
        /// Префаб с партиклами
        /// </summary>
        public GameObject ParticlesPrefab { get; private set; }

        /// <summary>
        /// Пользовательский набор доступных объектов
        /// </summary>
        [SerializeField]
        bool customProps = false;

        /// <summary>
        /// Read only when customProps is true, and the inspector shows the list only in that case.
        /// </summary>
        [FullInspector.InspectorShowIf("customProps")]
        [SerializeField]
        System.Collections.Generic.List<CommonProps> suitableProps;

        /// <summary>
        /// Keeps every particle object it spawns so that Cancel destroys exactly those.
        /// </summary>
        public class PropsParticleInstance : IHolderInteractionInstance {
            System.Collections.Generic.List<GameObject> particlesInstances;

            PropsParticles parent;

            IProps props;

            public PropsParticleInstance(IProps props, PropsParticles parent) {
                this.props = props;
                this.parent = parent;
                particlesInstances = new System.Collections.Generic.List<GameObject>();
            }

            public void Start() {
                // Passing true includes renderers on inactive children, so hidden parts of the
                // prop get particles too.
                var meshRenderers = props.GetComponentsInChildren<MeshRenderer>(true);
                foreach (var meshRenderer in meshRenderers) {
                    var instance = GameObject.Instantiate(parent.ParticlesPrefab);
                    // The copy is parented to the renderer and given zero local position and
                    // rotation, which places it at the renderer's origin.
                    instance.SetParent(meshRenderer);
                    instance.transform.localPosition = Vector3.zero;
                    instance.transform.localEulerAngles = Vector3.zero;
                    var particleSystems = instance.GetComponentsInChildren<ParticleSystem>();
                    foreach (var particleSystem in particleSystems) {
                        // Unity's shape module is a struct view onto the particle system, so
                        // setting its fields changes the system without assigning the struct back.
                        var shape = particleSystem.shape;
                        shape.shapeType = ParticleSystemShapeType.MeshRenderer;
                        shape.meshShapeType = ParticleSystemMeshShapeType.Triangle;
                        shape.meshRenderer = meshRenderer;
                    }
                    particlesInstances.Add(instance);
                    // Deactivating and reactivating the copy runs its components' enable handling
                    // again after the shape was changed.
                    instance.SetActive(false);
                    instance.SetActive(true);
                }
            }

            public void Cancel() {
                // Unity destroys the objects at the end of the frame; clearing the list means a
                // later call, such as Complete after Cancel, finds nothing left to destroy.
                particlesInstances.ForEach((instance) => { GameObject.Destroy(instance); });
                particlesInstances.Clear();
            }

            public void Complete() {
                Cancel();
            }
        }

        public IHolderInteractionInstance CreateInstance(ITaskHolder holder, Character subject) {
            PropsEntity propsEntity = holder as PropsEntity;
            if (propsEntity == null) return null;
            //если пользовательский набор не задан
            //или текущий объект присутствует в списке подходящих объектов,
            //то на объект накладываются партиклы
            if (!customProps || suitableProps.Contains(propsEntity.Props))
                return new PropsParticleInstance(propsEntity.Instance, this);
            else
                return null;
        }
    }

    /// <summary>
    /// Взаимодействие с героем: исчезновение героя
    /// </summary>
    public class DisappearHero : IHolderInteraction {
        /// <summary>
        /// Префаб партиклов дескинга
        /// </summary>
        public GameObject KillHeroParticlesPrefab { get; private set; }

        /// <summary>
        /// Время исчезновения героя
        /// </summary>
        public float DisappearanceTime { get; private set; }

        /// <summary>
        /// character is the one being removed; anomaly is the interaction's subject and only serves
        /// as the point to turn toward.
        /// </summary>
        public class DisappearHeroAction : IHolderInteractionInstance {
            DisappearHero parent;

            GameObject killHeroParticlesInstance;

            Character character;

            Character anomaly;

            public DisappearHeroAction(Character character, Character subject, DisappearHero parent) {
                this.character = character;
                this.anomaly = subject;
                this.parent = parent;
            }

            public void Start() {
                killHeroParticlesInstance = GameObject.Instantiate(parent.KillHeroParticlesPrefab);
                killHeroParticlesInstance.SetParent(character);
                killHeroParticlesInstance.transform.localPosition = Vector3.zero;
                killHeroParticlesInstance.transform.localEulerAngles = Vector3.zero;
                character.Animator.SetTrigger("anomalyKills");
                // Faces the character toward the anomaly and resets the model's local rotation, so
                // the model adds no turn of its own to that angle.
                character.Angle = character.GetLookAtAngle(anomaly.transform.position);
                character.Model.transform.localRotation = Quaternion.identity;

                character.StopMoving();
                // A running decision is torn down so it cannot steer the character while the kill
                // plays out.
                if (character.MakingDecision != null) {
                    character.MakingDecision.Dtor(true);
                }
                character.Agent.enabled = false;

                // Only a Hero has a Target object to hide.
                if (character is Hero) {
                    (character as Hero).Target.SetActive(false);
                }
            }

            /// <summary>
            /// Removes the particles, fires the anomalyDied trigger and lets the agent run again,
            /// leaving the character in the scene.
            /// </summary>
            public void Cancel() {
                GameObject.Destroy(killHeroParticlesInstance);
                character.Animator.SetTrigger("anomalyDied");
                character.Agent.enabled = true;
            }

            public void Complete() {
                // Passes the configured DisappearanceTime on to the character's Disappear call.
                character.Disappear( parent.DisappearanceTime, false);
            }
        }

        public IHolderInteractionInstance CreateInstance(ITaskHolder holder, Character subject) {
            var characterEntity = holder as CharacterEntity;
            if (characterEntity == null) return null;
            return new DisappearHeroAction(characterEntity.Instance, subject, this);
        }
    }
}
