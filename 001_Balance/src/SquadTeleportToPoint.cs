/*
 * On Start, teleports the squad's heroes to this object's position.
 */
using UnityEngine;

public class SquadTeleportToPoint : MonoBehaviour
{
    private void Start()
    {
        R.game.world.squad.TeleportHeroesTo(transform.position, true);
    }
}
