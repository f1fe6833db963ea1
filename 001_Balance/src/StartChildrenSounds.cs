using FullInspector;
using UnityEngine;

/// <summary>
/// Only if needed, to start all AudioSourse components on included child objects.  
/// </summary>
public class StartChildrenSounds : MonoBehaviour
{
	private void Update()
	{
        // Checks every frame, so any child source that stops is restarted in the next frame.
        GetComponentsInChildren<AudioSource>().ForEach(s => { if(!s.isPlaying) s.Play();});
	}
}
