/*
 * Mirrors a stat onto a UI slider. The constructor copies the stat's range and value, and Update,
 * which the owner calls each frame, copies the value again, hides the fill when it is zero or
 * below, then calls the OnUpdate hook for subclasses.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatSliderProcess
{
    public readonly Slider slider;
    private readonly Balance.Stat stat;

    public StatSliderProcess(Slider slider, Balance.Stat stat)
    {
        this.slider = slider;
        this.stat = stat;

        this.slider.minValue = (float)stat.minValue;
        this.slider.maxValue = (float)stat.maxValue;
        this.slider.value = (float)stat.value;
    }

    public bool IsShown
    {
        get { return slider.isActiveAndEnabled; }
        set { slider.SetActive(value); }
    }

    public void Update()
    {
        slider.value = (float)stat.value;
        // An empty fill rect is deactivated rather than left visible as a sliver.
        slider.fillRect.gameObject.SetActive(slider.value > 0);
        OnUpdate();
    }

    protected virtual void OnUpdate()
    {
        
    }
}
