/*
 * Runs a door prop between two rooms. Each frame an unlocked door opens toward the side of the
 * nearest active squad member in range, and closes once nobody is in range. A locked door, whose
 * NavMeshObstacle object is active, stays shut. While the door is open and a hero is in range,
 * both adjoining rooms become available. A plane object that Init creates can cover the doorway,
 * and the plane logic toggles it together with the collider height and highlighting.
 */
using UnityEngine;

using UniLinq;

public class Door : IProps<DoorEntity>
{
	private const float openCloseTime = 0.5f;

	#region Unity Editor
	[SerializeField]
	float upPlaneOffset = 2;
	[SerializeField]
	GameObject wholeDoor;
	[SerializeField]
	float heightOfCollider = 3;

	GameObject plane;
	#endregion

	#region Generated elements

	float defaultHeightOfCollider;
	NavMeshObstacle obstacle;
	Animator wholeAnimator;

	#endregion

	#region Door Open/Close Logic

	int openSide;   //positive or negative one or zero  if closed
	int OpenSide
	{
		get
		{
			return openSide;
		}
		// Only real changes reach the animator's openSide parameter, so writing the same value
		// every frame doesn't resend it.
		set
		{
			if (value == openSide)
				return;
			openSide = value;
			wholeAnimator.SetInteger("openSide", openSide);
		}
	}

	#endregion

	#region Collider service

	/// <summary>
	/// Sets the height of bounds and centres it at half that height, which keeps its bottom at
	/// local zero; 3 gives height 3 centred at 1.5.
	/// </summary>
	float ColliderSize
	{
		set
		{
			Vector3 size = bounds.size;
			size.y = value;

			Vector3 centr = bounds.center;
			centr.y = value / 2f;
			bounds.size = size;
			bounds.center = centr;
		}
	}

	#endregion

	public bool IsLocked
	{
		get
		{
			return obstacle.gameObject.activeSelf;
		}
	}

	/// <summary>
	/// Ignores the value unless the door has a shape with rooms on both sides. Even then, it
	/// forwards the value only when the door's current availability differs from whether either
	/// room is available.
	/// </summary>
	public override bool IsAvailable
	{
		set
		{
			if (Entity.Shape == null) return;

			RoomShape roomA = Entity.Shape.roomA;
			RoomShape roomB = Entity.Shape.roomB;
			if (roomA == null || roomB == null) return;
			bool anyRoomAvailable = roomA.entity.IsAvailable || roomB.entity.IsAvailable;
			if (anyRoomAvailable != IsAvailable)
			{
				base.IsAvailable = value;
			}
		}
	}

	public override void Init(PropsEntity entity)
	{
		base.Init(entity);

		wholeAnimator = wholeDoor.GetComponentInChildren<Animator>(true);
		obstacle = GetComponentInChildren<NavMeshObstacle>(true);
		// Height before resizing, which UpdatePlane restores when the plane is hidden.
		defaultHeightOfCollider = bounds.size.y;

		Balance.DoorProps doorProps = Entity.Props as Balance.DoorProps;
		// A plane is made unless the props are DoorProps with hidePlane set; props of any other
		// type also get one.
		if (doorProps == null || !doorProps.hidePlane)
		{
			plane = Instantiate(B.worldGeneration.Door.DoorPlane.asset);

			plane.SetParent(bounds.gameObject);
			plane.SetActive(true);

			plane.transform.localPosition = B.worldGeneration.Door.DoorPlane.asset.transform.localPosition;
			plane.transform.localRotation = Quaternion.identity;
		}
		ColliderSize = heightOfCollider;
	}

	void Update()
	{
		// The collider is a trigger while the door is unlocked and solid while it is locked.
		bounds.isTrigger = !IsLocked;

		if (IsLocked)
		{
			if (OpenSide != 0)
				OpenSide = 0;
			return;
		}

		bool moveForAny = false;

		var squad = R.game.world.squad.Characters;

		int side = 0;
		float _minDist = float.MaxValue;
		Character heroSide = null;
		for (int i = 0; i < squad.Count; i++)
		{
			Character ch = squad[i].Instance;

			if (ch == null || !ch.isActiveAndEnabled)
				continue;

			Transform tr = ch.transform;

			float distance = Vector3.Distance(tr.position, Position);
			// Signed offset of the character along the door's right axis, measured from the door's
			// pivot. Its sign picks the opening side: 0.4 to the right gives +1, and Mathf.Sign(0)
			// also gives +1.
			float sidePos = Vector3.Dot(tr.position, transform.right) - Vector3.Dot(transform.right, transform.position);

			moveForAny |= distance < B.worldGeneration.Door.DistanceToOpen;

			if (distance < _minDist)
			{
				_minDist = distance;
				side = ((int)Mathf.Sign(sidePos));
				// heroSide prefers heroes. A closer Hero always replaces it, but a non-hero is
				// taken only while it is still empty, so it may not be the nearest character.
				if (heroSide == null || ch is Hero)
					heroSide = ch;
			}


		}
		// The side is picked only when opening from closed, so an open door doesn't swing the
		// other way while someone passes. It closes when nobody is in range.
		if (OpenSide != 0 && !moveForAny)
			OpenSide = 0;
		else if (OpenSide == 0)
			if (moveForAny)
				OpenSide = side;




		// The distance is tested again because heroSide may be out of range or not a Hero.
		bool hero = heroSide is Hero && Vector3.Distance(heroSide.transform.position, Position) < B.worldGeneration.Door.DistanceToOpen;

		if (Entity.Shape != null && OpenSide!=0)
		{
			if (hero)
			{
			
				RoomReached(Entity.Shape.roomA, heroSide as Hero);
				RoomReached(Entity.Shape.roomB, heroSide as Hero);
			}
		}
	}

	void RoomReached(RoomShape room, Hero hero)
	{
		if (room == null || hero == null)
			return;
		// The flag turns on only when a room is not yet available, and nothing here turns it off.
		hero.NewRoomReached = hero.NewRoomReached || !room.entity.IsAvailable;
		room.entity.IsAvailable = true;
	}

	#region Plane Logic

	/// <summary>
	/// Hides the plane when both sides are available, where a missing room counts as available.
	/// Otherwise the plane shows only if a ray from above the door, cast toward the camera, hits a
	/// RoofTile. The collider then takes its default height without the plane and heightOfCollider
	/// with it.
	/// </summary>
	private void UpdatePlane()
	{
		RoomShape shapeA = Entity.Shape.roomA;
		RoomShape shapeB = Entity.Shape.roomB;
		bool availableA = shapeA == null || shapeA.entity.IsAvailable;
		bool availableB = shapeB == null || shapeB.entity.IsAvailable;
		if (availableA && availableB != false)
			SetPlaneActive(false);
		else
		{
			Ray ray = new Ray(transform.position + Vector3.up * upPlaneOffset, -(UnityEngine.Camera.main.transform.rotation * Vector3.forward));
			RaycastHit[] hits = Physics.RaycastAll(ray);
			bool needPlane = hits.Any(hit => (bool)hit.transform.gameObject.GetComponent<RoofTile>());
			SetPlaneActive(needPlane);
		}
		ColliderSize = !plane.activeSelf ? defaultHeightOfCollider : heightOfCollider;
	}

	void SetPlaneActive(bool state)
	{
		if (plane == null)
			return;
		if (plane.activeSelf == state)
			return;

		//Prevent child colliders from blocking click on room
		bounds.gameObject.SetActiveChildren(!state);

		plane.SetActive(state);
		// While the plane shows, its collider becomes the locator's position collider. The
		// highlighter materials are reinitialised after the children are toggled.
		if (Locator != null)
		{
			Locator.positionCollider = state ? plane.GetComponent<Collider>() : null;
		}

		var hl = bounds.gameObject.GetComponent<HighlightingSystem.Highlighter>();
		if (hl != null)
			hl.ReinitMaterials();
	}
	#endregion
}
