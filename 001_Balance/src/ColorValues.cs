/// <summary>
/// Selects one color channel: R, G, B, A, hue, saturation or value.
/// </summary>
public enum ColorValues
{
    R, G, B, A, Hue, Saturation, Value
}
