/*
 * Receives the ShotParticlesEvent animation event on the animator's object and forwards it to the
 * pistol.
 */
using UnityEngine;

public class ToolPistolEventHandler : MonoBehaviour
{
	public PistolObject Pistol { get; set; }

	private void ShotParticlesEvent()
	{
		Pistol.ShotParticlesEvent();
	}
}
