/*
 * Item describing one part, holding its index and the word attached to it.
 */
namespace Balance
{
    public class PaperPartItem : Item
    {
        public int partIndex;
        public string partWord;
    }
}
