/*
 * The game's one adjustable camera. It sizes and zooms the main camera as AdjustCamera does and
 * gives the instance that woke last through Instance.
 */
public class UniqueCamera : AdjustCamera
{
    public static UniqueCamera Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }
}
