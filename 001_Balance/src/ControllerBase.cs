/// <summary>
/// Stores the session environment given at construction and exposes it only through the explicit
/// IGameSessionEnvironmentHolder implementation.
/// </summary>
public class ControllerBase: IGameSessionEnvironmentHolder
{
    protected readonly IGameSessionEnvironment env;

    public ControllerBase(IGameSessionEnvironment env)
    {
        this.env = env;
    }
    
    IGameSessionEnvironment IGameSessionEnvironmentHolder.env => env;
}
