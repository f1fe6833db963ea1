/*
 * Base for story event effects. Awake destroys the object when CheckCondition fails. Start runs
 * the subclass Play first and then raises OnPlay, so subscribers see the effect already started.
 */
using System;
using UnityEngine;

public abstract class StoryEventPlayerBase : ObjectWithPrefabRef
{
    public event Action OnPlay;

    protected override void Awake()
	{
		base.Awake();
		if (!CheckCondition())
		{
			Destroy(gameObject);
		}
	}

	protected abstract void Play();

    protected void Start()
    {
        Play();
        if (OnPlay != null)
        {
            OnPlay();
        }
    }

	protected abstract bool CheckCondition();

	public static bool CameraFrameCondition(Vector3 position)
	{
		// The viewport spans 0 to 1 on both axes. Points behind the camera (z <= 0) are rejected.
		var cameraPoint = Camera.main.WorldToViewportPoint(position);
		var viewPort = new Rect(0, 0, 1, 1);
		// A viewport point of (0.5, 0.5, 10) passes, (1.2, 0.5, 10) is outside the frame, and z of
		// -3 lies behind the camera.
		return cameraPoint.z > 0 && viewPort.Contains(cameraPoint);
	}
}
