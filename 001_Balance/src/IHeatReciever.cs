/// <summary>
/// Anything that receives heat, with a temperature others can read and set.
/// </summary>
public interface IHeatReciever
{
    float Temperature { get; set; }
}
