/*
 * Flips mute on the shared music manager instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundUI : MonoBehaviour
{
    public void MuteOnOff()
    {
        SingletonComponent<MusicManager>.Instance.Mute = !SingletonComponent<MusicManager>.Instance.Mute;
    }
}
