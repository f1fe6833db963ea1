/*
 * Maps a target type to a function that parses a string into that type. Built-in entries cover
 * comma-split string arrays, int, float, double and bool, and registering a type again replaces
 * its parser.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public static class StringParsers {
    static Dictionary<Type, object> Parsers = new Dictionary<Type, object>();

    static StringParsers() {
        RegisterParser((string input) => { return input.Split(','); });
        RegisterParser((string input) => { return int.Parse(input); });
        RegisterParser((string input) => { return float.Parse(input, CultureInfo.InvariantCulture); });
        RegisterParser((string input) => { return double.Parse(input, CultureInfo.InvariantCulture); });
        RegisterParser((string input) => { return bool.Parse(input); });
    }

    public static void RegisterParser<T>(Func<string, T> parseFunction) {
        Parsers[typeof(T)] = parseFunction;
    }

    public static T Parse<T>(string input) {
        object function;
        // A type with no registered parser throws; the cast below always matches, because each
        // entry is stored under typeof(T).
        if (Parsers.TryGetValue(typeof(T), out function) == false) {
            throw new System.Exception("Could not find a parser for type " + typeof(T).FullName);
        }

        var typedFunction = function as Func<string, T>;

        return typedFunction(input);
    }
}
