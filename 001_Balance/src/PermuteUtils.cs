/*
 * Lazily yields every ordered selection of count items from a sequence; for a, b, c with count 2
 * it gives ab, ac, ba, bc, ca, cb. Permute takes each element in turn as the first item and
 * removes it by position with AllExcept. It then recurses on the rest with count minus one and
 * puts the chosen item in front with Concat.
 */
using System.Collections.Generic;

public class PermuteUtils
{
    public static IEnumerable<IEnumerable<T>> Permute<T>(IEnumerable<T> list, int count)
    {
        if (count == 0)
        {
            // A count of zero yields one empty sequence; a count above the number of items yields
            // nothing.
            yield return new T[0];
        }
        else
        {
            int startingElementIndex = 0;
            foreach (T startingElement in list)
            {
                IEnumerable<T> remainingItems = AllExcept(list, startingElementIndex);

                foreach (IEnumerable<T> permutationOfRemainder in Permute(remainingItems, count - 1))
                {
                    yield return Concat(new[] { startingElement }, permutationOfRemainder);
                }

                startingElementIndex++;
            }
        }
    }

    public static IEnumerable<T> Concat<T>(IEnumerable<T> a, IEnumerable<T> b)
    {
        foreach (T item in a)
        {
            yield return item;
        }

        foreach (T item in b)
        {
            yield return item;
        }
    }

    public static IEnumerable<T> AllExcept<T>(IEnumerable<T> input, int indexToSkip)
    {
        int index = 0;
        foreach (T item in input)
        {
            if (index != indexToSkip)
                yield return item;
            index++;
        }
    }
}
