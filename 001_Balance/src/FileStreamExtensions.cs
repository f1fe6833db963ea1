/*
 * Reads the rest of an open file stream into a string; disposing the reader also closes the passed
 * FileStream.
 */
using System.IO;

public static class FileStreamExtensions {
	public static string ReadToString(this FileStream fs) {
		using (var reader = new StreamReader(fs))
			return reader.ReadToEnd();
	}
}
