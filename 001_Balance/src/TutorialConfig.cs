/*
 * Balance data for the tutorial: the generation seed, the zones, the starting heroes and a
 * start-position selector.
 */
using System.Collections.Generic;
using Balance;

public class TutorialConfig : BalanceObject<TutorialConfig>
{
	public uint Seed { get; private set; }
	public ZoneList Zones { get; private set; }
	public List<CharacterDescription> Heroes { get; private set; }
	public IPositionSelector StartPosition { get; private set; }
}
