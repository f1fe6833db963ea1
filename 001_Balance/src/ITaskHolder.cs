/*
 * An object in the world that holds tasks. It exposes its task list and tags, display names,
 * target and blocked flags, room, interaction points, positions, GameObject and locator. It also
 * offers a same-room test and a callback for each completed task instance.
 */
using UnityEngine;
using System.Collections.Generic;
using Balance;

public interface ITaskHolder
{
	List<TaskInstance> Tasks { get; }
	IEnumerable<TaskTag> taskTags { get; }
	string name { get; }
	string labelName { get; }
	string caption { get; }
	bool IsTarget { get; }
	bool IsBlocked { get; set; }
	RoomEntity room { get; }
	InteractionPoint[] points { get; }
	Vector3 InstancePos { get; }
	Vector3 ColliderPos { get; }
	GameObject InstanceGameObject { get; }
	TaskLocator Locator { get; }

	bool IsInSameRoom(RoomEntity room);
	void OnTaskCompleted(TaskInstance instance);
}
