using UnityEngine;
using System.IO;
using System;
using Logs;
using Application = UnityEngine.Application;

public class DistrustReleaseLog : SingletonComponent<DistrustReleaseLog> {

	[SerializeField]
	private StackTraceLogType stackTraceType = StackTraceLogType.Full;

    private enum StackTraceSource
    {
        Native,
        SelfMade,
        Both
    }
    [SerializeField]
    private StackTraceSource stackTraceSource;

    private TextWriter writer;
    public bool simpleFormat;

	private string timestamp = null;
	public string Timestamp
	{
		get
		{
			return timestamp;
		}
	}

	public string logRelPath;

	public string LogPath
	{
		get
		{
			return Path.Combine(Application.dataPath, logRelPath);
		}
	}

	protected override void AwakeSingleton() {
        Application.stackTraceLogType = stackTraceType;

        timestamp = System.DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");

		// Aici setez in afara oricaror optiuni in Logs/LogModule setarile pentru LogModuleConfigs.Global
		// Daca se lasa aici in forma actuala se vor afisa toate logurile cu Debug.i
		Logs.Internal.Singleton<LogModuleConfigs.Global>.Instance.LogLevels = LogLevel.All;

        string fileName = "ReleaseLog";
		fileName += "_"+Timestamp;
		fileName += ".txt";
		fileName = Path.Combine(LogPath, fileName);
		writer = File.CreateText(fileName);

        Logger.OnLogEvent += HandleLog;

		LogModule<LogModuleConfigs.Global>.i("ReleaseLog on object: "+gameObject.name);
		LogModule<LogModuleConfigs.Global>.i("StackTrace type: {0}. StackTrace source: {1}.", Application.stackTraceLogType, stackTraceSource);

		Balance.WorldGenerationSettings.EditorSettings srcSettings = B.worldGeneration.Editor;
		LogModule<LogModuleConfigs.Global>.i("Game Version {0}.{1}.{2}", srcSettings.versionMajor, srcSettings.versionFeature, srcSettings.versionBugfix);
        LogModule<LogModuleConfigs.Global>.i("SVN revision {0}", B.gameSettings.revision.svnRevision);
        LogModule<LogModuleConfigs.Global>.i("Git revision {0}", B.gameSettings.revision.gitRevision);

        string exceptionMessage = DevConsoleUI.Cmd("dxdiag /dontskip /whql:off /t \"" + Path.Combine(LogPath, "DxDiag.txt") + "\"");
		if(exceptionMessage != string.Empty){
			LogModule<LogModuleConfigs.Global>.e(exceptionMessage);
		}

		InvokeRepeating("MemoryReport", 0, 10f);
	}

	string ToMb(uint value) {
		return (value / 1024f / 1024f)+"Mib";
	}

	void MemoryReport() {
		LogModule<LogModuleConfigs.Global>.i("Memory: total: {0} mh: {1} mhu: {2} res: {3} ",
			ToMb(UnityEngine.Profiler.GetTotalAllocatedMemory()),
			ToMb(UnityEngine.Profiler.GetMonoHeapSize()),
			ToMb(UnityEngine.Profiler.GetMonoUsedSize()),
			ToMb(UnityEngine.Profiler.GetTotalReservedMemory()));
	}

	private void HandleLog(ref LogEvent logEvent) {
		LogType type = LogType.Log;

        switch (logEvent.logLevel)
        {
            case LogLevel.Error:
                type = LogType.Error;
                break;
            case LogLevel.Exception:
                type = LogType.Exception;
                break;
            case LogLevel.Warning:
            case LogLevel.Debug:
                type = LogType.Warning;
                break;
        }

        HandleLog(logEvent.message, logEvent.stackTrace, type);
	}

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        switch (stackTraceSource)
        {
            case StackTraceSource.SelfMade:
                stackTrace = "SELFMADE: " + new System.Diagnostics.StackTrace().ToString();
                break;
            case StackTraceSource.Native:
                stackTrace = "NATIVE: " + stackTrace;
                break;
            case StackTraceSource.Both:
                stackTrace = string.Format("NATIVE: {0}{1}SELFMADE: {2}", stackTrace, Environment.NewLine, new System.Diagnostics.StackTrace().ToString());
                break;
        }

        if (simpleFormat)
        {
            if (type == LogType.Log || type == LogType.Warning)
                stackTrace = string.Empty;
            else
                stackTrace = "STACKTRACE: " + stackTrace + Environment.NewLine;
            writer.WriteLine(string.Format("TYPE: {0}{4}TIME: {2}{4}MESSAGE: {1}{4}{3}", 
                                type.ToString(), 
                                logString, 
                                System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ff"), 
                                stackTrace,
                                Environment.NewLine));
        }
        else
        {
            writer.WriteLine(string.Format("TYPE: {0}{3}MESSAGE: {1}{4}STACKTRACE: {2}{5}", 
                                type.ToString(), 
                                logString, 
                                stackTrace,
                                Environment.NewLine,
                                Environment.NewLine,
                                Environment.NewLine));
        }
        writer.Flush();
    }

    private void OnDestroy () {
        Logger.OnLogEvent -= HandleLog;
        if(writer != null)
            writer.Close();
    }
}
