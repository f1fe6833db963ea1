// Stand-in for Blackfire Studio's Frost camera effect: frost over the screen, coverage from 0
// (none) to 1 (all). Nothing is drawn here; it holds its coverage.
using UnityEngine;

namespace BlackfireStudio
{
    public class Frost : MonoBehaviour
    {
        public float coverage;
    }
}
