/*
 * Supplies the meta-game character slot counts and a map from arctic-base characters to an
 * availability flag.
 */
using Balance;
using System.Collections.Generic;
using UniLinq;

public class GameMetaController
{
    public int characterSlotsCount = 4;
    public int freeCharacterSlotsCount = 3;

    public Dictionary<CharacterDescription, bool> Characters
    {
        get
        {
            // Built anew on each get. The first three configured characters map to true and the
            // rest to false, so at least three are required, and a duplicate would make Add throw.
            var characters = B.worldGeneration.ArcticBaseConfig.characters.Characters.ToList();
            var result = new Dictionary<CharacterDescription, bool>();
            for (var i = 0; i < 3; i++)
            {
                result.Add(characters[i], true);
            }
            for (var i = 3; i < characters.Count; i++)
            {
                result.Add(characters[i], false);
            }
            return result;
        }
    }
}
