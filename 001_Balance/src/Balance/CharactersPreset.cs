/*
 * Holds the full list of character descriptions and exposes either all of them or only the first
 * N. N is the game setting for the minimum number of characters needed to start.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Balance
{
    public class CharactersPreset : BalanceObject<CharactersPreset>
    {
        [SerializeField]
        private CharacterDescription[] characters;

        public int Count
        {
            get
            {
                return B.gameSettings.minCharactersToStart;
                
            }
        }

        public IEnumerable<CharacterDescription> Characters
        {
            // Take stops at the array's end, so an array shorter than Count yields fewer
            // characters.
            get { return characters.Take(Count); }
        }

        public IEnumerable<CharacterDescription> AllCharacters
        {
            get { return characters; }

        }
    }
}
