// Stand-in for FullSerializer's fsJsonParser and fsJsonPrinter: JSON text to fsData and back,
// through System.Text.Json. Integers read as Int64, other numbers as Double; a Double is printed
// with a decimal point so that it reads back as a Double, and NaN or an infinity as a string.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace FullSerializer
{
    public static class fsJsonParser
    {
        public static fsResult Parse(string input, out fsData data)
        {
            data = null;
            if (string.IsNullOrEmpty(input))
                return fsResult.Fail("No input");
            try
            {
                var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
                // JsonDocument allows at most 64 levels of nesting by default, so deeper input
                // throws a JsonException here and comes back as a failed result; FullSerializer's
                // own recursive parser sets no such limit.
                using (var document = JsonDocument.Parse(input, options))
                    data = Convert(document.RootElement);
                return fsResult.Success;
            }
            catch (JsonException e)
            {
                return fsResult.Fail(e.Message);
            }
        }

        static fsData Convert(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, fsData>();
                    foreach (var property in element.EnumerateObject())
                        dict[property.Name] = Convert(property.Value);
                    return new fsData(dict);
                case JsonValueKind.Array:
                    var list = new List<fsData>();
                    foreach (var item in element.EnumerateArray())
                        list.Add(Convert(item));
                    return new fsData(list);
                case JsonValueKind.String:
                    return new fsData(element.GetString());
                case JsonValueKind.Number:
                    long i;
                    if (element.GetRawText().IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && element.TryGetInt64(out i))
                        return new fsData(i);
                    return new fsData(element.GetDouble());
                case JsonValueKind.True:
                    return new fsData(true);
                case JsonValueKind.False:
                    return new fsData(false);
                default:
                    return new fsData();
            }
        }
    }

    public static class fsJsonPrinter
    {
        public static string CompressedJson(fsData data)
        {
            return Print(data, false);
        }

        public static string PrettyJson(fsData data)
        {
            return Print(data, true);
        }

        static string Print(fsData data, bool indented)
        {
            var options = new JsonWriterOptions { Indented = indented, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, options))
                    Write(writer, data);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        static void Write(Utf8JsonWriter writer, fsData data)
        {
            switch (data.Type)
            {
                case fsDataType.Null:
                    writer.WriteNullValue();
                    break;
                case fsDataType.Boolean:
                    writer.WriteBooleanValue(data.AsBool);
                    break;
                case fsDataType.Int64:
                    writer.WriteNumberValue(data.AsInt64);
                    break;
                case fsDataType.Double:
                    double d = data.AsDouble;
                    string text = d.ToString("R", CultureInfo.InvariantCulture);
                    if (double.IsNaN(d) || double.IsInfinity(d))
                        writer.WriteStringValue(text);
                    else
                        writer.WriteRawValue(text.IndexOfAny(new[] { '.', 'E' }) < 0 ? text + ".0" : text, true);
                    break;
                case fsDataType.String:
                    writer.WriteStringValue(data.AsString);
                    break;
                case fsDataType.Array:
                    writer.WriteStartArray();
                    foreach (var item in data.AsList)
                        Write(writer, item);
                    writer.WriteEndArray();
                    break;
                case fsDataType.Object:
                    writer.WriteStartObject();
                    foreach (var entry in data.AsDictionary)
                    {
                        writer.WritePropertyName(entry.Key);
                        Write(writer, entry.Value);
                    }
                    writer.WriteEndObject();
                    break;
            }
        }
    }
}
