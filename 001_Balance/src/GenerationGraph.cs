/*
 * The random sequence world generation draws its seeds from. Each build of a world starts it anew
 * from the level seed R.Seed (ArcticBaseDungeonBuilder.SetEntityConfig), so the same seed gives the
 * same world, also when a generation is restarted.
 */
using DungeonArchitect.Utils;

public static class GenerationGraph
{
	public static PMRandom Instance { get; private set; }

	public static void Start()
	{
		Instance = new PMRandom(R.Seed);
	}
}
