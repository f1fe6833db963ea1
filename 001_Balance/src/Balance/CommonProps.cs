using System;
using System.Collections.Generic;
using FullInspector;
using System.Linq;
using Balance.PropsGenerationRules;
using UnityEngine;
#if UNITY_EDITOR
#endif

namespace Balance
{
	public class CommonProps : BalanceObject<CommonProps>, IProbability
	{
		public bool useLists = false;

		[NonSerialized]
		public CombineChildren.CombineResult combinedMesh;

		public RoomTag[] roomTags;

		[InspectorOrder(0)]
		public Range<int> maxInRoom = new Range<int>()
		{
			min = 100,
			max = 100
		};

		public bool MaxInBuilding { get; private set; }
		[InspectorShowIf("MaxInBuilding")]
		public int LimitPerBuilding { get; private set; }
		public bool MaxInZone { get; private set; }
		[InspectorShowIf("MaxInZone")]
		public int LimitPerZone { get; private set; }
		public bool labelDirectionLeft {get; private set;}
		public bool labelDirectionBottom {get; private set;}
		
		public State[] states;
		[HideInInspector]
		public TaskTag[] TaskTags {get; private set;}
		[SerializeField]
		[InspectorRange(0, 1)]
		[InspectorHideIf("UseStates")]
		private float probability = 1f;
		public float Probability
		{
			get
			{
				return probability;
			}
		}
		
		[SerializeField]
		[InspectorHideIf("useLists")]
		private Task[] Tasks {get; set;}
		[InspectorShowIf("useLists")]
		[SerializeField]
		private TaskList TaskList { get; set; }
		public Task[] AllTasks
		{
			get
			{
				if (useLists)
					return TaskList != null ? TaskList.tasks : null;
				return Tasks;
			}
		}
		
		public AssetRef<IProps> Model { get; private set; }
		public Position PropPosition { get; private set; }
		
		public Balance.PropsGenerationRules.IPropsRestiction[] restrictions;
		
		public bool AlwaysHighlight { get; private set; }
		public bool AvoidCombineMesh { get; private set; }
		public bool OnlyVisibleWalls { get; private set; }
		
		public bool UseStates { get { return states != null && states.Length > 0; } }
		public bool useStateInLabelName;
		
		public bool RotateFurniture { get; private set; }
		[InspectorShowIf("RotateFurniture")]
		public int RotationStep { get; private set; }
		[InspectorShowIf("RotateFurniture")]
		public int MaxAngle { get; private set; }

		public bool castShadow = true;
		public bool highPriority;
		public bool forceQuest;

		public bool IsMetRestrictions(RoomShape room)
		{
			if (restrictions == null)
				return true;
			return restrictions.All(r => r.IsMet(this, room));
		}

		public PropsType Type
		{
			get
			{
				if (this is WindowProps)
					return PropsType.Window;
				if (this is DoorProps)
					return PropsType.Door;
				if (this.name.StartsWith("Loot_"))
					return PropsType.Lootable;
                if (this.name.StartsWith("Utility_"))
                    return PropsType.Utility;
                if (this.name.StartsWith("Decor_"))
					return PropsType.Decor;
				if (this.name.StartsWith("Scenery_"))
					return PropsType.Scenery;
				return PropsType.None;
			}
		}

		public float PropSquare
		{
			get
			{
				var colliders = Model.asset.GetComponents<BoxCollider>();
				var collider = colliders.Find(x => x.isTrigger);
				if (collider != null)
				{
					return ((collider.size.x*collider.size.z)/(B.worldGeneration.ArcticBaseConfig.GridCellSize * B.worldGeneration.ArcticBaseConfig.GridCellSize));
				}
				else
				{
					return 0;
				}
			
			}
		}

		public Vector2 SizeInTileCoordinates
		{
			get
			{
				return SizeInWorldCoordinates / B.worldGeneration.ArcticBaseConfig.GridCellSize;
			}
		}

		public Vector2 SizeInWorldCoordinates
		{
			get
			{
				var colliders = Model.asset.GetComponents<BoxCollider>();
				var collider = colliders.Find(x => x.isTrigger);
				if (collider != null)
				{
					return new Vector2(collider.size.x, collider.size.z);
				}
				else
				{
					return Vector2.zero;
				}
			}
		}

		public List<PropAndState> PropsAndStates
		{
			get
			{
				var result = new List<PropAndState>();
				var self = this;
				if (self == null || self.states == null || self.states.Length == 0)
				{
					result.Add(new PropAndState(this));
				} 
				else 
				{
					foreach (var state in self.states) 
					{
						result.Add(new PropAndState(this, state));
					}
				}
				return result;
			}
		}

		public IEnumerable<Task> GetAllTasks()
		{
			var self = this;
			if (self != null && self.UseStates && self.states != null)
			{
				
				return states.Where(state => state.AllTasks != null).SelectMany(state => state.AllTasks);				
			}
			else
				return AllTasks;
		}

		public bool IsMet(RoomShape room)
		{
			return roomTags == null || roomTags.Length == 0 || roomTags.Contains(room.tag);
		}

		public class State : IProbability
		{
			public bool useLists;
			public SoundConfig commonTaskSound;
			public bool isLooped;
			public float temperature;
			
			[SerializeField]
			[InspectorRange(0, 1)]
			private float probability = 1f;

			[InspectorHideIf("useLists")]
			[SerializeField]
			private Task[] Tasks {get; set;}
			[InspectorShowIf("useLists")]
			[SerializeField]
			private TaskList TaskList { get; set; }
			public Task[] AllTasks
			{
				get
				{
					if (useLists)
						return TaskList != null ? TaskList.tasks : null;
					return Tasks;
				}
			}
			public ITaskAction periodicAction;
			public double periodicRepeatTime = 1;
			

			public float Probability
			{
				get
				{
					return probability;
				}
				set
				{
					probability = value;
				}
			}

			public State()
			{
				;
			}

			public State(string name, Task[] tasks, float probability = 1, float temperature = 0)
			{
				this.Name = name;
				this.Tasks = tasks;
				this.probability = probability;
				this.temperature = temperature;
			}
			public string Name { get; private set; }
		}
		protected void PrepareStates(StatePropEntity entity, System.Random random, State[] states = null)
		{
			states = states ?? this.states;
			if (states == null)
				return;
			foreach(var state in states)
			{
				var innerState = new StatePropEntity.State();
				innerState.Name = state.Name;
				innerState.temperature = state.temperature;
				innerState.commonState = state;
				entity.States.Add(innerState);
				innerState.TaskInstances = new List<TaskInstance>();
				if (state.AllTasks != null)
				foreach(var task in state.AllTasks)
				{
					PrepareEntityTasks(task, entity, innerState.TaskInstances);
				}
			}
			entity.SetState((random != null ? states.RandomChoiceProbability(random) : states[0]).Name);
		}
		
		public virtual PropsEntity CreateEntity(System.Random random = null)
		{
			if (UseStates)
			{
				var entity_st = new StatePropEntity();
				entity_st.Props = this;
				PrepareStates(entity_st, random);
				return entity_st;
			}
			var entity = new PropsEntity();
			entity.Props = this;
			if (AllTasks != null)
			foreach(var task in AllTasks)
			{
				PrepareEntityTasks(task, entity, entity.Tasks);
			}
			return entity;
		}
		public StatePropEntity CreateEntity(System.Random random, State[] states)
		{
			var entity_st = new StatePropEntity();
			entity_st.Props = this;
			PrepareStates(entity_st, random, states: states);
			return entity_st;
		}
		void PrepareEntityTasks(Task task, PropsEntity entity, List<TaskInstance> list)
		{
			if (task == null)
			{
				LogModule<LogModuleConfigs.Global>.e("Props {0} has NONE task!", entity.Props.name);
				return;
			}
			if(task.Lootable)
				return;//already it is loot
			var taskInstance = new TaskInstance(task, entity);
			if (task.postAction is ComplexAction)
			{
				var addItemActions = (task.postAction as ComplexAction).Actions.Where(action => action is AddSpecificItemsAction);
				var itemsForAdd = new List<ItemInstance>();
				foreach(var action in addItemActions)
					itemsForAdd.AddRange((action as AddSpecificItemsAction).GetItems());
				if (itemsForAdd.Any())
					taskInstance.CustomStartTriggerCondition = new IsAvailablePlaceInInventory(itemsForAdd.ToArray());	
			}
			else if (task.postAction is AddSpecificItemsAction)
			{
				taskInstance.CustomStartTriggerCondition = new IsAvailablePlaceInInventory((task.postAction as AddSpecificItemsAction).GetItems().ToArray());
			}
			list.Add(taskInstance);
		}
    }

	public struct PropAndState : IProbability
	{
		public PropAndState(CommonProps prop, CommonProps.State state = null)
		{
			this.propState = new KeyValuePair<CommonProps, CommonProps.State>(prop, state);
		}

		KeyValuePair<CommonProps, CommonProps.State> propState;

		public CommonProps Key 
		{
			get
			{
				return propState.Key;
			}
		}

		public CommonProps.State Value 
		{
			get
			{
				return propState.Value;
			}
		}
		public float Probability
		{
			get
			{
				return Value != null ? Value.Probability : Key.Probability;
			}
		}
	}
}
