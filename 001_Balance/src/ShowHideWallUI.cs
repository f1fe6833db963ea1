/*
 * Debug buttons that flip a local wall-hidden flag and push it to the World found in the scene,
 * mark every room available, and set the fast-tasks cheat.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShowHideWallUI : MonoBehaviour
{
    private bool wallHidded;
    [SerializeField] private float intensity;
    
    public void OnHideWalls()
    {
        wallHidded = !wallHidded;
        FindObjectOfType<World>().wallHidden = wallHidded;
    }

    public void RemoveAllRoofs()
    {
        foreach (var room in R.game.world.AllRooms)
        {
            room.IsAvailable = true;
        }
    }

    public void SetFastTasks(bool value)
    {
        SingletonComponent<GameBalanceSingletones>.Instance.CheatSettings.isFastTasks = value;
    }

}
