/*
 * Tints an icon from StatMinColor to StatMaxColor by the slider's value over its max; a value of
 * 25 with a max of 100 gives the colour a quarter of the way along.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconSliderProcess : StatSliderProcess
{
    private readonly Image icon;

    public IconSliderProcess(Slider slider, Balance.Stat stat, Image icon) : base (slider, stat)
    {
        this.icon = icon;
    }

    protected override void OnUpdate()
    {
        var colorStart = B.gameSettings.visual.selection.StatMinColor;
        var colorEnd = B.gameSettings.visual.selection.StatMaxColor;
        icon.color = Color.Lerp(colorStart, colorEnd, slider.value / slider.maxValue);
    }
}
