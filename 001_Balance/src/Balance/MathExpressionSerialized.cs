/*
 * Balance formulas. A MathExpressionSerialized<T> holds the formula text. Its evaluator method,
 * marked [MathExpressionEvaluator], passes its arguments to EvaluateMathExpression, and the formula
 * names them by that method's parameter names (any letter case). The text is compiled on first use
 * and again whenever it changes. A formula may use numbers, those variables, + - * /, ^ (power,
 * right-associative), unary minus, parentheses and the functions min, max (one or more arguments),
 * abs, sqrt, floor, ceil, round (halves away from zero), exp, log (natural) and clamp(x, min, max).
 * Example for ValueWithMaxFormula: "clamp(value / mValue, 0, 1) ^ 2". A malformed formula throws
 * FormatException naming the formula and the position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Balance
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MathExpressionEvaluatorAttribute : Attribute
    {
    }

    /// <summary>
    /// T is the concrete formula class itself, so VariableNames can look up the evaluator method on
    /// it by reflection.
    /// </summary>
    [Serializable]
    public abstract class MathExpressionSerialized<T> where T : MathExpressionSerialized<T>
    {
        /// <summary>
        /// A null or empty expression fails to compile: Atom finds nothing to read and throws
        /// "unexpected end".
        /// </summary>
        public string expression;

        /// <summary>
        /// Remembers which text the cached delegate was built from, so an edited expression is
        /// noticed and recompiled; neither field is saved with the asset.
        /// </summary>
        [NonSerialized]
        private string compiledExpression;
        [NonSerialized]
        private Func<double[], double> compiled;

        /// <summary>
        /// The arguments must come in the evaluator method's parameter order, because each variable
        /// is read by its position. With an evaluator (value, mValue), the formula "value" reads
        /// args[0].
        /// </summary>
        protected double EvaluateMathExpression(params double[] args)
        {
            if (compiled == null || compiledExpression != expression)
            {
                compiled = MathExpressionParser.Compile(expression, VariableNames(args.Length));
                compiledExpression = expression;
            }
            return compiled(args);
        }

        /// <summary>
        /// Parameter names of T's evaluator method that takes count arguments.
        /// </summary>
        private static string[] VariableNames(int count)
        {
            // Takes the first method on T that carries the attribute and has count parameters;
            // LINQ First throws InvalidOperationException if there is none.
            var method = typeof(T).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.IsDefined(typeof(MathExpressionEvaluatorAttribute), true) && m.GetParameters().Length == count);
            return method.GetParameters().Select(p => p.Name).ToArray();
        }
    }

    /// <summary>
    /// Recursive descent over: sum = product (('+' | '-') product)*; product = unary (('*' | '/')
    /// unary)*; unary = ('-' | '+') unary | power; power = atom ('^' unary)?; atom = number |
    /// variable | function '(' sum (',' sum)* ')' | '(' sum ')'. Each rule returns a function of
    /// the variable values, so evaluating does no parsing.
    /// </summary>
    internal class MathExpressionParser
    {
        /// <summary>
        /// Arity 0 takes one or more arguments.
        /// </summary>
        private static readonly Dictionary<string, (int arity, Func<double[], double> apply)> functions =
            new Dictionary<string, (int, Func<double[], double>)>(StringComparer.OrdinalIgnoreCase)
        {
            { "min", (0, a => a.Min()) },
            { "max", (0, a => a.Max()) },
            { "abs", (1, a => Math.Abs(a[0])) },
            { "sqrt", (1, a => Math.Sqrt(a[0])) },
            { "floor", (1, a => Math.Floor(a[0])) },
            { "ceil", (1, a => Math.Ceiling(a[0])) },
            { "round", (1, a => Math.Round(a[0], MidpointRounding.AwayFromZero)) },
            { "exp", (1, a => Math.Exp(a[0])) },
            { "log", (1, a => Math.Log(a[0])) },
            { "clamp", (3, a => Math.Min(Math.Max(a[0], a[1]), a[2])) },
        };

        /// <summary>
        /// pos is the index of the next unread character; Accept and Atom advance it, and Error
        /// reports it.
        /// </summary>
        private readonly string text;
        private readonly string[] variables;
        private int pos;

        private MathExpressionParser(string text, string[] variables)
        {
            this.text = text ?? string.Empty;
            this.variables = variables;
        }

        /// <summary>
        /// Parsing must consume the whole text: for "2 3", Sum stops after 2 and the leftover '3'
        /// throws "unexpected '3'" at position 2.
        /// </summary>
        public static Func<double[], double> Compile(string text, string[] variables)
        {
            var parser = new MathExpressionParser(text, variables);
            var result = parser.Sum();
            parser.SkipSpaces();
            if (parser.pos < parser.text.Length)
            {
                throw parser.Error("unexpected '" + parser.text[parser.pos] + "'");
            }
            return result;
        }

        /// <summary>
        /// Operators chain to the left: "8-3-2" builds (8-3)-2 and gives 3.
        /// </summary>
        private Func<double[], double> Sum()
        {
            var left = Product();
            while (true)
            {
                // The lambdas need this copy. Capturing left directly would make the new delegate
                // call itself and recurse forever.
                var l = left;
                if (Accept('+'))
                {
                    var r = Product();
                    left = a => l(a) + r(a);
                }
                else if (Accept('-'))
                {
                    var r = Product();
                    left = a => l(a) - r(a);
                }
                else
                {
                    return left;
                }
            }
        }

        private Func<double[], double> Product()
        {
            var left = Unary();
            while (true)
            {
                var l = left;
                if (Accept('*'))
                {
                    var r = Unary();
                    left = a => l(a) * r(a);
                }
                else if (Accept('/'))
                {
                    var r = Unary();
                    left = a => l(a) / r(a);
                }
                else
                {
                    return left;
                }
            }
        }

        /// <summary>
        /// Minus binds looser than power: "-2 ^ 2" is -4.
        /// </summary>
        private Func<double[], double> Unary()
        {
            if (Accept('-'))
            {
                var operand = Unary();
                return a => -operand(a);
            }
            return Accept('+') ? Unary() : Power();
        }

        /// <summary>
        /// The exponent is parsed with Unary, which leads back here. So "2^3^2" is 2^9 = 512, and
        /// "2^-1" is 0.5.
        /// </summary>
        private Func<double[], double> Power()
        {
            var basis = Atom();
            if (!Accept('^'))
            {
                return basis;
            }
            var exponent = Unary();
            return a => Math.Pow(basis(a), exponent(a));
        }

        private Func<double[], double> Atom()
        {
            if (Accept('('))
            {
                var inner = Sum();
                Expect(')');
                return inner;
            }

            // Accept('(') has already skipped spaces, so pos is at the first real character. A
            // number is a run of digits and dots. "1.2.3" fails with "bad number", and "1e3" stops
            // at 'e', which Compile then rejects.
            int start = pos;
            if (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
            {
                while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
                {
                    pos++;
                }
                double number;
                if (!double.TryParse(text.Substring(start, pos - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
                {
                    throw Error("bad number");
                }
                return a => number;
            }

            // A name cannot start with a digit, because digits were taken above. Letters, digits
            // and underscores follow.
            while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_'))
            {
                pos++;
            }
            if (pos == start)
            {
                throw Error(pos < text.Length ? "unexpected '" + text[pos] + "'" : "unexpected end");
            }
            var name = text.Substring(start, pos - start);

            // A '(' after the name, spaces allowed, makes it a function call. Without one the name
            // is looked up as a variable, even if it matches a function name.
            if (Accept('('))
            {
                (int arity, Func<double[], double> apply) function;
                if (!functions.TryGetValue(name, out function))
                {
                    throw Error("unknown function " + name);
                }
                // At least one argument is parsed, so "max()" fails with "unexpected ')'".
                var args = new List<Func<double[], double>> { Sum() };
                while (Accept(','))
                {
                    args.Add(Sum());
                }
                Expect(')');
                // The arity is checked only after the closing parenthesis, so the error position
                // points past the call.
                if (function.arity != 0 && args.Count != function.arity)
                {
                    throw Error(name + " takes " + function.arity + " arguments");
                }
                var argArray = args.ToArray();
                // Every evaluation computes the argument values into a new array before the
                // function is applied.
                return a => function.apply(Array.ConvertAll(argArray, arg => arg(a)));
            }

            // The index is resolved once here. Matching ignores letter case, so "Value" and
            // "value" both read the parameter named value.
            int index = Array.FindIndex(variables, v => string.Equals(v, name, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                throw Error("unknown variable " + name);
            }
            return a => a[index];
        }

        /// <summary>
        /// Whitespace is skipped before each expected character, so spaces are allowed between any
        /// two tokens.
        /// </summary>
        private bool Accept(char c)
        {
            SkipSpaces();
            if (pos < text.Length && text[pos] == c)
            {
                pos++;
                return true;
            }
            return false;
        }

        private void Expect(char c)
        {
            if (!Accept(c))
            {
                throw Error("'" + c + "' expected");
            }
        }

        private void SkipSpaces()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
            {
                pos++;
            }
        }

        /// <summary>
        /// The position is the zero-based character index where parsing stopped.
        /// </summary>
        private FormatException Error(string message)
        {
            return new FormatException(string.Format("Formula \"{0}\" at {1}: {2}", text, pos, message));
        }
    }
}
