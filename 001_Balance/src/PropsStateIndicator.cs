/*
 * Switches groups of GameObjects on and off to mirror whether a chosen state prop is in a given
 * state. UpdateState runs at Start and resolves each indicator's prop, either through a selector
 * relative to this object's own prop or by prop type across the world. Update then toggles
 * switchOn and switchOff whenever the match result changes.
 */
using UnityEngine;
using FullInspector;
using Balance;
using UniLinq;

public class PropsStateIndicator : BaseBehavior
{
	public class IndicatorObject
	{
		public GameObject[] switchOn;
		public GameObject[] switchOff;

        [HideInInspector]
        public StatePropEntity entity;
        [HideInInspector]
	    public bool? oldState = null;

        public bool useSelector;

        [InspectorHideIf("useSelector")]
        public CommonProps props;

        [InspectorShowIf("useSelector")]
        public PropsByPropsSelector selector;

	    public string state;
	}

	public IndicatorObject[] indicatorObjects;

	// Use this for initialization
	void Start ()
	{
		UpdateState ();
	}

	public void UpdateState()
	{
		PropsEntity holder = null;
		var prop = gameObject.GetComponent<IProps>();
		if (prop != null)
		{
			holder = prop.BaseEntity;
		}

	    foreach (var obj in this.indicatorObjects)
		{
	        var findPropEntities = obj.useSelector ?
	            obj.selector.SelectBy(holder) :
	            R.game.world.AllProps.Where(e => e.Props == obj.props);

			var entity = findPropEntities.FirstOrDefault ();
			// A missing prop leaves entity as it was; an indicator without an entity reads as not
			// in state, so its switchOff objects are shown.
			if (entity == null)
			{
				Log.w ("Requested indicator prop {0} not found in zone", obj.props);
				continue;
			}
			obj.entity = entity as StatePropEntity;
			if (obj.entity == null)
			{
				Log.w ("Requested indicator prop {0} is not StatePropsEntity", obj.props);
			}
		}
	}

	void Update()
	{
        foreach (var obj in this.indicatorObjects)
		{
			var isState = obj.entity != null && obj.entity.CurrentState.Name == obj.state;
			if (obj.oldState.HasValue && obj.oldState.Value == isState)
				continue;
			obj.oldState = isState;
            if (obj.switchOn != null)
                obj.switchOn.ForEach(go => go.SetActive(isState));
            if (obj.switchOff != null)
                obj.switchOff.ForEach(go => go.SetActive(!isState));
		}
	        
	}
}
