/*
 * While the singleton lives, appends every Unity log message to ReleaseLog.txt in the working
 * directory. Each entry holds the message type and the message. It also carries either a timestamp
 * or the stack trace, chosen by simpleFormat. The file is opened on singleton wake, and it is
 * closed with the handler removed on destroy.
 */
using System.IO;
using UnityEngine;

public class ReleaseLog : SingletonComponent<ReleaseLog>
{
	private TextWriter writer;

	public bool simpleFormat;

	protected override void AwakeSingleton()
	{
		// CreateText replaces any earlier file, so each run starts a fresh log.
		writer = File.CreateText("ReleaseLog.txt");

		Application.logMessageReceived += HandleLog;
		LogModule<LogModuleConfigs.Global>.i("ReleaseLog on object: " + gameObject.name);
	}

	private void HandleLog(string logString, string stackTrace, LogType type)
	{
		if(simpleFormat)
		{
			writer.WriteLine(string.Format("TYPE: {0}{3}TIME: {2}{5}MESSAGE: {1}{4}", type, logString,
				System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ff"), System.Environment.NewLine, System.Environment.NewLine, System.Environment.NewLine));
		}
		else
		{
			writer.WriteLine(string.Format("TYPE: {0}{3}MESSAGE: {1}{4}STACKTRACE: {2}{5}", type, logString, stackTrace,
				System.Environment.NewLine, System.Environment.NewLine, System.Environment.NewLine));
		}

		// Flushing after every entry keeps the file complete even if the app ends abruptly.
		writer.Flush();
	}

	private void OnDestroy()
	{
		Application.logMessageReceived -= HandleLog;
		if(writer != null)
		{
			writer.Close();
		}
	}
}
