/*
 * Collects an indented generation log in memory and writes it to disk on Report. Begin raises the
 * indent for the Event lines that follow and End lowers it, so the two calls need pairing; List
 * wraps a series of lines in one such block. Report empties the buffer and then picks a file name.
 * Fatal either flags the run as failed for a retry or writes the log and quits.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static class GenLog
{
	static bool fail;
	static StringBuilder builder = new StringBuilder();
	/// <summary>
	/// Number of tabs put before each line; Init resets it but keeps the buffered text.
	/// </summary>
	static int depth = 0;

	public static void Init()
	{
		depth = 0;
		fail = false;
	}

	public static bool IsFailed()
	{
		return fail;
	}

	public static void Event(string message, params object[] args)
	{
		for (int i = 0; i < depth; ++i)
			builder.Append("\t");

		builder.AppendFormat(message, args);
		builder.Append(System.Environment.NewLine);
	}

	public static void Begin(string message, params object[] args)
	{
		Event(message, args);
		++depth;
	}

	public static void End()
	{
		--depth;
	}

	public static void List(string name, System.Collections.Generic.IEnumerable<string> list)
	{
		Begin(name);
		foreach (string s in list)
			Event(s);
		End();
	}

	public static void Report()
	{
		string log = builder.ToString();
		if (log.IsEmpty())
			return;

		builder.Length = 0;

		// log to file
		string path = "DistrustGenLog";

		var log2file = SingletonComponent<DistrustReleaseLog>.Instance;
		if (log2file != null)
		{
			string filePath = string.Empty;

			// find valid name
			for (int i = 0;; ++i)
			{
				filePath = Path.Combine(log2file.LogPath, path + "_" + log2file.Timestamp + "_" + i + ".py");

				if (!File.Exists(filePath))
					break;
			}

			path = filePath;
		}
		else
		{
			path = Path.Combine(Paths.privateDataPath, path + ".py");
		}

		try
		{
			File.WriteAllText(path, log);
		}
		catch
		{
			LogModule<LogModuleConfigs.Global>.e("Can't write generation log file");
		}
	}

	public static void Fatal(string message, params object[] args)
	{
		// With retries enabled the failure is only flagged for callers polling IsFailed; otherwise
		// the log is written out before quitting.
		if (B.gameSettings.WorldGenerationSettings.generateAgainIfFailed)
		{
			fail = true;
			LogModule<LogModuleConfigs.Global>.e(message, args);
			Event(message, args);
		}
		else
		{
			Event(message, args);
			Report();
			LogModule<LogModuleConfigs.Global>.e(message, args);
			Application.Quit();
		}
	}

	public static void Warning(string message, params object[] args)
	{
		Event(message, args);
	}
	public static void Error(string message, params object[] args)
	{
		Event(message, args);
		LogModule<LogModuleConfigs.Global>.e(message, args);
	}
}
