/*
 * Selector rule for window props. Sockets of type CustomOutWin always pass; other sockets pass
 * only for arctic base models that win a random roll against the window probability, and accepted
 * wall sockets are recorded as outside windows of the building's zone.
 */
using DungeonArchitect;

public class WindowGenerationRules : SelectorRule
{
    public override bool CanSelect(PropTypeData prop, PropSocket socket, UnityEngine.Matrix4x4 propTransform, IDungeonModel model, System.Random random)
    {
        if (socket.SocketType == "CustomOutWin")
            return true;

        // The type test comes first, so other models fail without drawing from the random
        // generator.
        if (model is ArcticBaseEntity && B.worldGeneration.Wall.WindowProbability > random.NextFloat())
        {
            var wallSocket = socket.model as WallTransform;
            // Accepted sockets that are not walls still pass but are not recorded.
            if (wallSocket != null)
                wallSocket.Building.Shape.zone.outsideWindows.Add(new OutsideWall 
                {
                    cellId = socket.cellId, 
                    anchor = wallSocket.Anchor,
                });
            return true;
        }
        return false;
    }
}
