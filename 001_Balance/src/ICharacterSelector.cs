/*
 * Filters or reorders a sequence of characters into the characters it selects.
 */
using System.Collections.Generic;

public interface ICharacterSelector
{
	IEnumerable<CharacterEntity> GetCharacters(IEnumerable<CharacterEntity> characters);
}
