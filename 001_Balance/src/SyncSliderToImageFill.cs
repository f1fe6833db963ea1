/*
 * Copies the slider's value into the fillAmount of every listed image each frame. Unity clamps
 * fillAmount to 0–1, so values outside that range saturate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SyncSliderToImageFill : MonoBehaviour
{
    public Slider slider;
    public List<Image> images;

    // Use this for initialization
    void Start()
    {
        // When no slider is assigned, a Slider on the same object is used instead.
        if (slider == null)
        {
            slider = GetComponent<Slider>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (images == null)
        {
            return;
        }

        foreach(Image image in images)
        {
            image.fillAmount = slider.value;
        }
    }
}
