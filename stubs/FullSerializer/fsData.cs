// Stand-in for FullSerializer's fsData and fsDataType: one JSON value (null, bool, double, int64,
// string, array or object), the tree that fsSerializer writes and reads.
using System;
using System.Collections.Generic;

namespace FullSerializer
{
    public enum fsDataType
    {
        Array,
        Object,
        Double,
        Int64,
        Boolean,
        String,
        Null
    }

    /// <summary>
    /// Two fsData values compare by reference in this stub, unlike FullSerializer's fsData, which
    /// overrides Equals and the == operator to compare the values they hold, element by element for
    /// lists and dictionaries.
    /// </summary>
    public sealed class fsData
    {
        // null, bool, double, long, string, List<fsData> or Dictionary<string, fsData>; fsSerializer
        // changes it in place to add "$id" to a node already written.
        internal object value;

        public static readonly fsData Null = new fsData();

        public fsData() { }
        public fsData(bool boolean) { value = boolean; }
        public fsData(double f) { value = f; }
        public fsData(long i) { value = i; }
        public fsData(string str) { value = str; }
        public fsData(Dictionary<string, fsData> dict) { value = dict; }
        public fsData(List<fsData> list) { value = list; }

        public static fsData CreateDictionary()
        {
            return new fsData(new Dictionary<string, fsData>());
        }

        public static fsData CreateList()
        {
            return new fsData(new List<fsData>());
        }

        public fsDataType Type
        {
            get
            {
                if (value == null) return fsDataType.Null;
                if (value is bool) return fsDataType.Boolean;
                if (value is double) return fsDataType.Double;
                if (value is long) return fsDataType.Int64;
                if (value is string) return fsDataType.String;
                if (value is List<fsData>) return fsDataType.Array;
                return fsDataType.Object;
            }
        }

        public bool IsNull { get { return value == null; } }
        public bool IsBool { get { return value is bool; } }
        public bool IsDouble { get { return value is double; } }
        public bool IsInt64 { get { return value is long; } }
        public bool IsString { get { return value is string; } }
        public bool IsList { get { return value is List<fsData>; } }
        public bool IsDictionary { get { return value is Dictionary<string, fsData>; } }

        public bool AsBool { get { return As<bool>(); } }
        public double AsDouble { get { return As<double>(); } }
        public long AsInt64 { get { return As<long>(); } }
        public string AsString { get { return As<string>(); } }
        public List<fsData> AsList { get { return As<List<fsData>>(); } }
        public Dictionary<string, fsData> AsDictionary { get { return As<Dictionary<string, fsData>>(); } }

        T As<T>()
        {
            if (value is T)
                return (T)value;
            throw new InvalidCastException("fsData holds " + Type + ", not " + typeof(T).Name);
        }

        public override string ToString()
        {
            return fsJsonPrinter.CompressedJson(this);
        }
    }
}
