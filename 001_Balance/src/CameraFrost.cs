/*
 * Each frame, drives the camera frost from the current hero's cameraFrostValue. If a Frost
 * component is enabled it sets that component's coverage; otherwise it sets the _Coverage property
 * of the frost image material and also starts and stops a looping freezing sound. It then sets the
 * alpha of the anomaly warning image.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using BlackfireStudio;

public class CameraFrost : MonoBehaviour
{
    [SerializeField]
    private float coverageThreshold;

    Frost frost;

    float currentTemperature;
    
    AudioSource audio;

    void Awake()
    {
        frost = GetComponent<Frost>();
    }

    private void StopFreezingSound()
    {
        if (audio != null)
        {
            Destroy(audio.gameObject);
            audio = null;
        }
    }

    void Update()
    {
        // Each early exit stops the sound and also skips the anomaly warning update.
        if (!GamePanel.SceneInstance.frostImage.isActiveAndEnabled)
        {
            StopFreezingSound();
            return;
        }

        if (CharacterMoveController.SceneInstanceSilent == null)
        {
            StopFreezingSound();
            return;
        }


        Hero character = CharacterMoveController.SceneInstance.CurrentCharacter;
        if (character == null)
        {
            StopFreezingSound();
            return;
        }

        if (frost == null || !frost.enabled)
        {
            var mat = GamePanel.SceneInstance.frostImage.material;
            float curValue = 1 - character.cameraFrostValue;
            float oldValue = mat.GetFloat("_Coverage");

            mat.SetFloat("_Coverage", curValue);

            // The sound plays only while coverage is below the threshold and fell this frame.
            // Example with a threshold of 0.5: a change from 0.6 to 0.4 starts it, but if the
            // value stays at 0.4 the next frame, the sound is destroyed.
            if (curValue < coverageThreshold && curValue < oldValue)
            {
                if (audio == null)
                {
                    audio = AudioSourceCreator.Create3DAudioSource();
                    SoundManager.Instance.PlaySound(audio, B.gameSettings.soundSettings.freezingSound, true);
                }
            }
            else
            {
                if (audio != null)
                {
                    Destroy(audio.gameObject);
                    audio = null;
                }
            }
        }
        else
        {
            // In this branch the audio is left as it is.
            frost.coverage = B.gameSettings.visual.Frozen.CameraFrozenMax * character.cameraFrostValue;    
        }
            

        if (!GamePanel.SceneInstance.AnomalyWarningImage.isActiveAndEnabled)
        {
            return;
        }

        Image anomalyImage = GamePanel.SceneInstance.AnomalyWarningImage;
        anomalyImage.color = new Color(1f, 1f, 1f, character.visualAnomalyWarningValue);
    }
}
