/*
 * Wraps stored math expressions as typed formulas: each class exposes an evaluator method, marked
 * with MathExpressionEvaluator, whose arguments are passed in order to EvaluateMathExpression from
 * the MathExpressionSerialized base. StatsFormula adds an overload that reads health, food and
 * stamina from a Stats collection and feeds them to its numeric evaluator.
 */
using System;
using Balance;
using FullInspector;
namespace Balance
{
    [Serializable]
    public class ValueFormula : MathExpressionSerialized<ValueFormula>
    {
        [MathExpressionEvaluator]
        public double GetValue(double value)
        {
            return EvaluateMathExpression(value);
        }
    }

    [Serializable]
    public class ValueWithMaxFormula : MathExpressionSerialized<ValueWithMaxFormula>
    {
        [MathExpressionEvaluator]
        public double GetValue(double value, double mValue)
        {
            return EvaluateMathExpression(value, mValue);
        }
    }

    [Serializable]
    public class ValueWithMinMaxFormula : MathExpressionSerialized<ValueWithMinMaxFormula>
    {
        [MathExpressionEvaluator]
        public double GetValue(double value, double minValue, double maxValue)
        {
            return EvaluateMathExpression(value, minValue, maxValue);
        }
    }

    [Serializable]
    public class MinMaxFormula : MathExpressionSerialized<MinMaxFormula>
    {
        [MathExpressionEvaluator]
        public double GetValue(double l, double r)
        {
            return EvaluateMathExpression(l, r);
        }
    }

    [Serializable]
    public class StatsFormula : MathExpressionSerialized<StatsFormula>
    {
        public double GetStat(Stats stats)
        {
            // One shared fallback Stat is used for every missing stat type, so the formula sees
            // the value a freshly constructed Stat holds instead of failing on an absent entry.
            var defaultStat = new Stat();
            // The argument order health, food, stamina must match the parameter order of the
            // evaluator overload below.
            return GetStat(
                    stats.GetOrDefault(StatType.Health, defaultStat).value,
                    stats.GetOrDefault(StatType.Food, defaultStat).value,
                    stats.GetOrDefault(StatType.Stamina, defaultStat).value);
        }

        [MathExpressionEvaluator]
        public double GetStat(double HEALTH, double FOOD, double STAMINA)
        {
            return EvaluateMathExpression(HEALTH, FOOD, STAMINA);
        }

    }

}
