/// <summary>
/// Anything that emits heat at a readable temperature.
/// </summary>
public interface IHeatEmitter
{
    float Temperature { get; }    
}
