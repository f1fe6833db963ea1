/*
 * The random sequence world generation draws its seeds from. It follows the level seed R.Seed: a
 * new seed starts a new sequence, so the same seed gives the same world, while draws within one
 * seed go on (a generation restarted with the same seed gets other numbers).
 */
using DungeonArchitect.Utils;

public static class GenerationGraph
{
	private static PMRandom instance;
	private static uint seed;

	public static PMRandom Instance
	{
		get
		{
			if (instance == null || seed != R.Seed)
			{
				seed = R.Seed;
				instance = new PMRandom(seed);
			}
			return instance;
		}
	}
}
