/*
 * String helpers for formatting, hashing, encoding, parsing and line wrapping. WrapStringByLength
 * chooses between two wrappers. WrapStringByLengthNormal breaks rows at spaces and re-enters
 * WrapStringByLength on the rest. WrapStringByLengthHieroglyphs packs punctuation-delimited pieces
 * into rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

using ICSharpCode.SharpZipLib.GZip;


public static class StringExtensions
{
	private static UTF8Encoding utf8Encoding = new UTF8Encoding();

    /// <summary>
    /// Puts a space before every uppercase letter and trims the leading one: "MaxHealth" gives "Max
    /// Health" and "HPBar" gives "H P Bar".
    /// </summary>
    public static string SplitCamelCase(this string str)
    {
		return Regex.Replace(str, "([A-Z])", " $1", RegexOptions.None).Trim();
	}

	/// <summary>
	/// Hashes the UTF-8 bytes and writes each of the 16 hash bytes as two hex digits, 32 characters
	/// in all.
	/// </summary>
	public static string GetMD5AsHex(this string input)
	{
		var inputBytes = input.ToUtf8Bytes();
		var md5Obj = new MD5CryptoServiceProvider();
		var hashBytes = md5Obj.ComputeHash(inputBytes);

		StringBuilder hash = new StringBuilder();
		for (int i = 0; i < hashBytes.Length; i++)
		{
			hash.Append(hashBytes[i].ToString("x2")); //lowercase mandatory!
		}

		return hash.ToString();
	}

	public static string ToBase64String(this string str)
	{
		return ToUtf8Bytes(str).ToBase64String();
	}

	public static byte[] ToUtf8Bytes(this string str)
	{
		return utf8Encoding.GetBytes(str);
	}

	public static byte[] ToBytesFromBase64(this string str)
	{
		return Convert.FromBase64String(str);
	}

	public static bool Contains(this string str, char c)
	{
		for (int i = 0; i < str.Length; i++)
		{
			if (str[i] == c)
				return true;
		}
		return false;
	}

	public static bool IsEmail (this string inputEmail)
	{
		string strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" +
			@"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" +
			@".)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
		Regex re = new Regex(strRegex);
		return re.IsMatch(inputEmail);
	}

	public static bool IsEmpty(this string str)
	{
		return str == null || str.Length == 0;
	}

	public static string DecodeHtmlChars(this string str)
	{
		// Splitting on "&#" leaves each entity's digits at the start of every piece after the
		// first. "A&#66;C" splits into "A" and "66;C"; the second becomes "BC", and the pieces
		// join to "ABC".
		var substrs = str.Split(new[] {"&#"}, StringSplitOptions.None);
		for (int i = 1; i < substrs.Length; ++i)
		{
			var index = substrs[i].IndexOf(';');
			if (index < 0)
			{
				continue;
			}
			var substr = substrs[i].Substring(0, index);
			// Non-decimal text such as the hex form "x41" makes Convert.ToInt32 throw, and the
			// catch leaves that piece as it is.
			try
			{
				var num = Convert.ToInt32(substr, 10);
				substrs[i] = ((char)num) + substrs[i].Substring(index + 1);
			}
			catch
			{
				// skip
			}
		}

		return String.Join(String.Empty, substrs);
	}

	/// <summary>
	/// Case-insensitive: only "1", "yes", "on" and "true" give true, and null or empty gives false.
	/// </summary>
	public static bool ToBool(this string str)
	{
		if (String.IsNullOrEmpty(str))
			return false;

        var lower = str.ToLowerInvariant();
        return lower == "1" || lower == "yes" || lower == "on" || lower == "true";
	}

	public static string GetSafeFileName(this string str)
	{
		var safeFileName = str;

		safeFileName = safeFileName.Replace(" ", String.Empty);

		var incorrectSymbols = Path.GetInvalidFileNameChars();
		foreach (var invalidSymbol in incorrectSymbols)
		{
			safeFileName = safeFileName.Replace(invalidSymbol.ToString(), String.Empty);
		}

		return safeFileName;
	}



	public static byte[] ToGZip(this string str)
	{
		byte[] bytes;
		using (var stream = new MemoryStream())
		{
			// The inner usings close the gzip stream before ToArray runs, so the returned bytes
			// include the finished gzip trailer.
			using (var gzip = new GZipOutputStream(stream))
			using (var writer = new StreamWriter(gzip))
				writer.Write(str);

			bytes = stream.ToArray();
		}

		return bytes;
	}

	/// <summary>
	/// Trims the string like you would do "somewords".Substring (0, length) + "..."
	/// but returns the string if it has smaller lenght than lenth specifies
	/// </summary>
	/// <returns>The trim with ellipse.</returns>
	/// <param name="str">String.</param>
	/// <param name="length">Length.</param>
	public static string TrimWithEllipse(this string str, int length)
	{
		// The result can be up to length plus 3 characters, because the ellipsis is added after
		// the cut.
		if(str.Length > length)
		{
			return str.Substring(0, length) + "...";
		}
		else
		{
			return str;
		}
	}

	/// <summary>
	/// Returns the string with first character as lower register.
	/// For example: Str_Is_Some_Str_Of_Short_Underscore -> str_Is_Some_Str_Of_Short_Underscore
	/// </summary>
	/// <returns>The character to lower.</returns>
	/// <param name="str">String.</param>
	public static string FirstCharacterToLower(this string str)
	{
		if (String.IsNullOrEmpty(str) || Char.IsLower(str, 0))
			return str;

		return Char.ToLowerInvariant(str[0]) + str.Substring(1);
	}

	/// <summary>
	/// Works only for custom symbols - for example if you want to get first black char or SPACE char.
	/// for every usual search (like space or '-') please, use function IndexOf from string
	/// </summary>
	/// <returns>The in middle.</returns>
	/// <param name="str">String.</param>
	/// <param name="symbol">Symbol.</param>
	public static int FindCharInMiddle(this string str, char symbol)
	{
		if (String.IsNullOrEmpty(str))
		{
			return -1;
		}

		// Searches outward from the middle and tests the higher index before the lower at each
		// step. In "a-b-c" with '-', index 2 fails and then index 3 matches, so 3 is returned
		// rather than 1.
		var mid = str.Length / 2;
		for (
			int left = mid, right = mid;
			left < str.Length || right >= 0;
			++left, --right
		)
		{
			if (left < str.Length && str[left] == symbol)
			{
				return left;
			}
			else if (right >= 0 && str[right] == symbol)
			{
				return right;
			}
		}

		return -1;
	}

	public static string WrapStringByLength(this string str, int length, bool onlyForHieroglyphs = false)
	{
		// Language.IsHieroglyphs chooses the wrapper, and that path wraps at half the given
		// length. With onlyForHieroglyphs set, other text is returned untouched.
		if (Language.IsHieroglyphs())
		{
			return str.WrapStringByLengthHieroglyphs(length / 2);
		}
		else
		{
			if (onlyForHieroglyphs)
			{
				return str;
			}
			return str.WrapStringByLengthNormal(length);
		}
	}

	public static string WrapStringByLengthNormal(this string str, int length)
	{
		var rows = str.Split('\n');

		for (int i = 0; i < rows.Length; ++i)
		{
			if (rows[i].Length > length)
			{
				var splitIndex = 0;
				var words = rows[i].Split(' ');
				for (var j = 0; j < words.Length; j++)
				{
					var wordLength = words[j].Length;
					splitIndex += wordLength;
					// splitIndex + j counts the characters through word j, including the j spaces
					// before it. Once that passes length, adding j gives the index just past word
					// j. If the word is shorter than length, subtracting its length plus one steps
					// back to the space before it. For "aaa bbb ccc" with length 5, j=1 gives
					// 6+1=7 and then 7-4=3, the first space.
					if (splitIndex + j > length)
					{
						splitIndex += j;
						if (wordLength < length)
						{
							splitIndex -= wordLength + 1;
						}
						break;
					}
				}

				// Only a space at splitIndex is replaced. A word at least length long leaves
				// splitIndex just past itself, so the break comes after that word. The new text is
				// wrapped again, so "aaa bbb ccc" ends as three rows.
				if (splitIndex > 0 && splitIndex < rows[i].Length)
				{
					var rowWithinBorders = new StringBuilder(rows[i]).Replace(' ', '\n', splitIndex, 1).ToString();
					rows[i] = rowWithinBorders.WrapStringByLength(length);
				}
			}
		}

		StringBuilder result = new StringBuilder();

		rows.ForEach(row =>
		{
			result.AppendLine(row);
		});

		// Strips the trailing Environment.NewLine added by AppendLine.
		result.Remove(result.Length - Environment.NewLine.Length, Environment.NewLine.Length);
		return result.ToString();
	}

	public static string WrapStringByLengthHieroglyphs(this string str, int length)
	{
		string[] rows = str.Split('\n');
		List<string> result = new List<string>();

		foreach (string row in rows)
		{
			// Rows within the limit, including empty ones, pass through unchanged.
			if (row.Length <= length)
			{
				result.Add(row);
				continue;
			}

			// The lookbehind splits after each space or listed punctuation mark, keeping the mark
			// at the end of the preceding piece.
			string[] columns = Regex.Split(row, @"(?<=[ 。！，：？])");

			string addedColumns = string.Empty;

			foreach (string column in columns)
			{
				// A piece longer than length goes unbroken on a row of its own, after the pending
				// row is flushed.
				if (column.Length > length)
				{
					if (!addedColumns.IsEmpty())
					{
						result.Add(addedColumns);
						addedColumns = string.Empty;
					}
					result.Add(column);
				}
				else if (addedColumns.Length + column.Length > length)
				{
					// The pending row is never empty here, because an empty one would have sent
					// this piece into the branch above. This piece then starts the next row.
					result.Add(addedColumns);
					addedColumns = column;
				}
				else
				{
					addedColumns += column;
				}
			}

			if (!addedColumns.IsEmpty())
			{
				result.Add(addedColumns);
			}
		}

		StringBuilder final = new StringBuilder();
		result.ForEach(row =>
		{
			final.AppendLine(row);
		});
		final.Remove(final.Length - Environment.NewLine.Length, Environment.NewLine.Length);
		return final.ToString();
	}
}
