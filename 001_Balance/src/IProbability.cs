/// <summary>
/// Anything that carries a float probability.
/// </summary>
public interface IProbability
{
    float Probability { get; }
}
