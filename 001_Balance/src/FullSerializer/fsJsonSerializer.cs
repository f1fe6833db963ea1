/*
 * Turns objects into JSON text, UTF-8 bytes or files and back again. Each call uses a new
 * fsSerializer, plus fsJsonPrinter or fsJsonParser for the text. Every method reports failure
 * through the returned fsResult instead of throwing, and the file overloads build on the string
 * overloads.
 */
using System.IO;
using System;

namespace FullSerializer {
    public static class fsJsonSerializer {
        public static fsResult TrySerialize<T>(T instance, out string json, bool pretty = false) {
            fsData data;
            var result = new fsSerializer().TrySerialize<T>(instance, out data);

            if (result.Failed)
            {
                // On failure the output is an empty string; the byte overload below gives null
                // instead.
                json = string.Empty;
                return result;
            }

            if (!pretty)
                json = fsJsonPrinter.CompressedJson(data);
            else
                json = fsJsonPrinter.PrettyJson(data);

            // A successful result is returned as it is, so any warnings it carries reach the
            // caller.
            return result;
        }

        public static fsResult TrySerialize<T>(T instance, out byte[] bytes, bool pretty = false)
        {
            fsData data;
            var result = new fsSerializer().TrySerialize<T>(instance, out data);

            if (result.Failed)
            {
                bytes = null;
                return result;
            }

            string json;
            if (!pretty)
                json = fsJsonPrinter.CompressedJson(data);
            else
                json = fsJsonPrinter.PrettyJson(data);

            bytes = System.Text.Encoding.UTF8.GetBytes(json);

            return result;
        }

        public static fsResult TryDeserialize<T>(string json, out T instance) {
            instance = default(T);

            // Null or empty text fails before any parsing.
            if (json == null || json.Length == 0) return fsResult.Fail("Json is empty");

            fsData data;

            var result = fsJsonParser.Parse(json, out data);
            if (result.Failed) return result;

            var serializer = new fsSerializer();

            // instance starts as default(T) and is passed by ref, so it is still default if
            // parsing fails above.
            result = serializer.TryDeserialize<T>(data, ref instance);
            return result;
        }

        public static fsResult TrySerialize<T>(
            T instance, FileInfo file, bool pretty = false) {
            string json;
            var result = TrySerialize<T>(instance, out json, pretty);
            if (result.Failed) {
                return result;
            }


            try {
                // Overwrites any existing file; an I/O error becomes a failed result that holds
                // the exception text.
                File.WriteAllText(file.FullName, json);
            } catch (Exception e) {
                return fsResult.Fail(e.ToString());
            }

            return result;
        }

        public static fsResult TryDeserialize<T>(FileInfo file, out T instance) {
            string json = string.Empty;

            try
            {
                json = File.ReadAllText(file.FullName);
            }
            catch (Exception e)
            {
                instance = default(T);
                // A read error becomes a failed result; otherwise the text is parsed as in the
                // string overload.
                return fsResult.Fail(e.ToString());
            }

            var result = TryDeserialize(json, out instance);
            return result;
        }
    }
}
