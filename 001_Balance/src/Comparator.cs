/*
 * Tests a value against a stored threshold with one of five operators, using the default comparer
 * for T. The tested value is the left side: with Less and a threshold of 3, IsMet(2) is true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Comparator<T>
{
    private enum CompareOperator
    {
        Equal,
        Greater, 
        Less,  
        GreaterOrEqual, 
        LessOrEqual
    }

    [SerializeField]
    CompareOperator compareOperator;

    public T value;

    public bool IsMet(T other)
    {
        Comparer<T> comparer = Comparer<T>.Default;
        int compared = comparer.Compare(other, value);

        switch(compareOperator)
        {
            case CompareOperator.Equal:
                return compared == 0;
            case CompareOperator.Greater:
                return compared > 0;
            case CompareOperator.GreaterOrEqual:
                return compared >= 0;
            case CompareOperator.Less:
                return compared < 0;
            case CompareOperator.LessOrEqual:
                return compared <= 0;
            default:
                // Reached when the stored operator holds a number outside the five named values.
                throw new InvalidOperationException();
        }
    }
}
