/*
 * Writes an fsData tree depth-first into an in-memory binary stream using BinaryWriter encodings.
 * No type tags, counts or separators are written, so a reader must know the shape of the data in
 * advance.
 */
using System;
using System.Globalization;
using System.IO;

namespace FullSerializer {
    /// <summary>
    /// Generates a binary stream for a given data instance.
    /// </summary>
    public static class fsDataBinaryWriter {
        private static void BuildBinary(fsData data, BinaryWriter writer) {
            switch (data.Type) {
                case fsDataType.Null:
                    // Null is written as a four-byte integer zero.
                    writer.Write(0);
                    break;

                case fsDataType.Boolean:
                    writer.Write(data.AsBool);
                    break;

                case fsDataType.Double:
                    // Doubles are stored as invariant-culture strings, so the decimal separator
                    // never depends on the machine's locale.
                    writer.Write(ConvertDoubleToString(data.AsDouble));
                    break;

                case fsDataType.Int64:
                    writer.Write(data.AsInt64);
                    break;

                case fsDataType.String:
                    writer.Write(data.AsString);
                    break;

                case fsDataType.Object:
                    // Each object entry is written as its key string followed by its value.
                    foreach (var entry in data.AsDictionary) {
                        writer.Write(entry.Key);
                        BuildBinary(entry.Value, writer);
                    }
                    break;

                case fsDataType.Array:
                    foreach (var entry in data.AsList) {
                        BuildBinary(entry, writer);
                    }
                    break;
            }
        }

        private static string ConvertDoubleToString(double d) {
            if (double.IsInfinity(d) || double.IsNaN(d))
                return (d).ToString(CultureInfo.InvariantCulture);
            
            return (d).ToString(CultureInfo.InvariantCulture);
        }

        public static MemoryStream GenerateBinary(fsData data) {
            var memoryStream = new MemoryStream();
            var binaryWriter = new BinaryWriter(memoryStream);

            BuildBinary(data, binaryWriter);

            // The stream's position is left at the end of the written data, so rewind it before
            // reading.
            return memoryStream;
        }
    }
}
