/*
 * Provides an in-game developer console that, in debug builds, collects every Logger event into a
 * list and shows it in an EnhancedScroller, adding new rows and jumping to the bottom each frame.
 * Awake creates the list and subscribes OnLog, so the scroller callbacks and AppendLogs rely on
 * Awake having run in a debug build. Update also toggles the console panel on the backquote key,
 * but only when devConsoleEnabled is set. The remaining public methods are button handlers for
 * cheat flags, zone jumps, panels and time scale, and static helpers that run cmd.exe to read svn
 * and git revision text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Balance;
using UniLinq;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using Debug = UnityEngine.Debug;

public class DevConsoleUI : MonoBehaviour, IEnhancedScrollerDelegate, IReporterUI
{
    [SerializeField] private GameObject statsPanel;
    [SerializeField] private GameObject console;
    [SerializeField] private GameObject lightPanel;
    [SerializeField] private Text timerUI;
    private double timer;
    private bool timeShownLog;

    /// <summary>
    /// Filled by OnLog in the order events arrive; a list index is the dataIndex the scroller asks
    /// for.
    /// </summary>
    private List<LogEvent> logs;

    /// <summary>
    /// Every row gets this same height from GetCellViewSize.
    /// </summary>
    [SerializeField]
    protected float logCellSize;
    [SerializeField]
    protected EnhancedScroller logsScroller;
    [SerializeField]
    protected ScrollRect detailsScrollRect;
    [SerializeField]
    protected Text detailsText;
    [SerializeField]
    protected Toggle detailsToggle;
    [SerializeField]
    protected ReporterUILogElement logElementPrefab;
    [SerializeField] private Text svnText;
    [SerializeField] private Text gitText;
    /// <summary>
    /// While true, Update calls AppendLogs every frame; nothing in this class sets it to false.
    /// </summary>
    private bool append = true;

    void Start()
    {
        // Shows the revision strings stored in game settings rather than calling Revision at
        // runtime.
        svnText.text = B.gameSettings.revision.svnRevision;
        gitText.text = B.gameSettings.revision.gitRevision;
    }

    /// <summary>
    /// execute cmd.exe with arguments
    /// </summary>
    /// <returns>
    /// the output of cmd.exe (so you can better understand what actually happened ...)
    /// </returns>
    public static string Cmd(string commandLine)
    {
        // Runs "cmd.exe /c" plus the command in the data folder with no window, and returns what
        // it writes to standard output; if starting the process throws a SystemException the
        // result is "<unavailable>".
        ProcessStartInfo psi = new ProcessStartInfo();
        psi.CreateNoWindow = true;
        psi.FileName = "cmd.exe";
        psi.WorkingDirectory = Application.dataPath;
        psi.Arguments = "/c " + commandLine;
        psi.RedirectStandardOutput = true;
        psi.RedirectStandardError = true;
        psi.UseShellExecute = false;
        string str;
        try
        {
            using (Process new_proc = Process.Start(psi))
            {
                str = new_proc.StandardOutput.ReadToEnd();
            }
        }
        catch (SystemException)
        {
            str = "<unavailable>";
        }

        return str;
    }
    
    public static void Revision(out string svn, out string git)
    {
        // The svn output is cut between "Revision:" and "Node Kind:" and trimmed, so "Revision:
        // 42" then "Node Kind: dir" yields "42"; if either marker is missing the result is an
        // empty string.
        ProcessStartInfo psi = new ProcessStartInfo();
        psi.CreateNoWindow = true;
        psi.FileName = "cmd.exe";
        psi.WorkingDirectory = Application.dataPath;
        psi.Arguments = "/c svn info";
        psi.RedirectStandardOutput = true;
        psi.RedirectStandardError = true;
        psi.UseShellExecute = false;
        try
        {
            string str;
            using (Process new_proc = Process.Start(psi))
            {
                str = new_proc.StandardOutput.ReadToEnd();
            }
            str = getBetween(str, "Revision:", "Node Kind:");
            svn = str.Trim();
        }
        catch (SystemException ex)
        {
            // Each failure path assigns a placeholder, so both out values are set whatever
            // happens.
            Console.WriteLine(ex.Message);
            svn = "unavailable";
        }

        psi = new ProcessStartInfo();
        psi.CreateNoWindow = true;
        psi.FileName = "cmd.exe";
        // Git runs in the Code subfolder, and its output is kept untrimmed, including any trailing
        // newline.
        psi.WorkingDirectory = Path.Combine(Application.dataPath, "Code");
        psi.Arguments = "/c git rev-parse --short HEAD";
        psi.RedirectStandardOutput = true;
        psi.RedirectStandardError = true;
        psi.UseShellExecute = false;

        try
        {
            string str;
            using (Process new_proc = Process.Start(psi))
            {
                str = new_proc.StandardOutput.ReadToEnd();
            }
            git = str;
        }
        catch (SystemException ex)
        {
            Console.WriteLine(ex.Message);
            git = "unavailable";
        }

    }
    
    public static string getBetween(string strSource, string strStart, string strEnd)
    {
        // Both markers must occur, and the end marker is searched only from the end of the first
        // start marker: for "aXbYc" with "X" and "Y", Start is 2, End is 3, and "b" is returned.
        if (strSource.Contains(strStart) && strSource.Contains(strEnd))
        {
            int Start = strSource.IndexOf(strStart, 0) + strStart.Length;
            int End = strSource.IndexOf(strEnd, Start);
            return strSource.Substring(Start, End - Start);
        }

        return string.Empty;
    }
    
    void Awake()
    {
        // Outside debug builds the list is never created and no log events are collected.
        if (!Debug.isDebugBuild)
        {
            return;
        }

        logs = new List<LogEvent>();
        AdditionalInfo = new Dictionary<string, string>();
        // From here on each Logger event is appended to logs by OnLog.
        Logger.OnLogEvent += OnLog;

        // wire up scroller delegate so we can return the size
        // of the cells and the number of cells we have.
        if (Debug.isDebugBuild && logsScroller != null)
        {
            logsScroller.Delegate = this;
        }
        // The console starts hidden; the backquote key in Update shows it.
        console.gameObject.SetActive(false);
    }

    private void OnLog(ref LogEvent logEvent)
    {
        // Only appends; the scroller sees the new entry when AppendLogs next notices the higher
        // count.
        logs.Add(logEvent);
    }

    #region scroller delegate
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return logs.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return logCellSize;
    }

    /// <summary>
    /// Switches the details toggle on, then writes level and time, the message, and the stack trace
    /// under a "[Stacktrace]" heading.
    /// </summary>
    public void ShowReporterLogDetails(ref LogEvent log)
    {
        detailsToggle.isOn = true;
        var sb = new System.Text.StringBuilder();
        sb.AppendFormat("{0} @ {1}", log.logLevel.ToString(), log.FormatTime(false));
        sb.AppendLine();
        sb.Append(log.message);
        sb.AppendLine();
        sb.AppendLine("[Stacktrace]");
        sb.Append(log.stackTrace);

        detailsText.text = sb.ToString();
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // The scroller hands back a view built from the prefab; SetData binds it to the log at
        // dataIndex and passes this console in, so the cell can call ShowReporterLogDetails.
        ReporterUILogElement logElement = scroller.GetCellView(logElementPrefab) as ReporterUILogElement;
        logElement.SetData(logs[dataIndex], this);
        return logElement;
    }
    #endregion

    /// <summary>
    /// Reloads only when logs grew since the last call, then sets the vertical position to 0, which
    /// is the bottom, so the newest entry is visible.
    /// </summary>
    public void AppendLogs()
    {
        Range range = GetNewLogsRange();

        // Example: 5 logs at the last call and 8 now gives first 5, last 8, count 3 and a reload;
        // at 5 again the count is 0 and nothing happens.
        if (range.count == 0)
        {
            return;
        }

        // scroll to bottom
        if (logsScroller != null)
        {
            logsScroller.ReloadData(true);
            if (logsScroller.ScrollRect != null)
            {
                logsScroller.ScrollRect.verticalNormalizedPosition = 0f;
            }
        }

    }

    /// <summary>
    /// Half-open span of new log indices, first included and last excluded; only count is read.
    /// </summary>
    struct Range
    {
        public int first;
        public int last;
        public int count { get { return last - first; } }
    }

    /// <summary>
    /// Log count seen at the last AppendLogs call; starts at 0.
    /// </summary>
    private int prevLogsCount;



    private Range GetNewLogsRange()
    {
        int first = prevLogsCount;
        // Stored before returning, so each new log is counted in exactly one range.
        prevLogsCount = logs.Count;

        return new Range()
        {
            first = first,
            last = logs.Count,
        };
    }

    void Update()
    {
        // With the console disabled, neither the list refresh nor the backquote toggle runs,
        // although OnLog still collects events.
        if (!Debug.isDebugBuild || !SingletonBalanceObject<GameSettings>.Instance.devConsoleEnabled)
        {
            return;
        }

        if (this.append)
        {
            AppendLogs();
        }
        if (Input.GetKeyDown(KeyCode.BackQuote))
        {
            console.SetActive(!console.activeSelf);
        }
    }

    public void SetFastTasks(bool value)
    {
        SingletonComponent<GameBalanceSingletones>.Instance.CheatSettings.isFastTasks = value;
    }

    public void SetGodMode(bool value)
    {
        SingletonComponent<GameBalanceSingletones>.Instance.CheatSettings.isGodMode = value;
    }

    public bool HideDialog
    {
        get
        {
            return SingletonComponent<GameBalanceSingletones>.Instance.CheatSettings.hideDialog;
        }
        set
        {
            SingletonComponent<GameBalanceSingletones>.Instance.CheatSettings.hideDialog = value;
        }
    }

    public void AddRemoveAllObstacles()
    {
        // Flips the trigger flag of every BoxCollider and the enabled state of every
        // NavMeshObstacle found, so a second call restores the first state.
        var mapLevelPropses = FindObjectsOfType<BoxCollider>();
        var navMeshObstacles = FindObjectsOfType<NavMeshObstacle>();

        foreach (var mapLevelProp in mapLevelPropses)
        {
            mapLevelProp.isTrigger = !mapLevelProp.isTrigger;
        }

        foreach (var navMeshObstacle in navMeshObstacles)
        {
            navMeshObstacle.enabled = !navMeshObstacle.enabled;
        }
    }

    public void RemoveAllRoofs()
    {
        // Sets IsAvailable to true on every room; nothing here sets it back.
        foreach (var room in R.game.world.AllRooms)
        {
            room.IsAvailable = true;
        }
    }

    public void ToNextZone()
    {
        NextZone();
    }

    public void ToFinalZone()
    {
        SceneObj<GamePanel>.SceneInstance.SetFinalZone(null, false);
    }

    public void ShowHideStatsPanel()
    {
        statsPanel.gameObject.SetActive(!statsPanel.gameObject.activeSelf);
    }

    public void ShowHideLightPanel()
    {
        lightPanel.gameObject.SetActive(!lightPanel.gameObject.activeSelf);
    }

    public void HideConsole()
    {
        console.SetActive(false);
    }

    private Dictionary<string, string> AdditionalInfo { get; set; }

    public void ResetStats()
    {
        SDK.Instance.ResetStats();
    }

    public static void NextZone()
    {
        // With no blocker in the current zone it logs an error and stops; otherwise it clears that
        // blocker's tasks, has its Locator rebuild them into the same list, and asks GamePanel to
        // move on through it.
        var blocker = R.game.world.CurrentZone.Blockers.FirstOrDefault();
        if (blocker == null)
        {
            LogModule<LogModuleConfigs.Global>.e("Zone {0} has not blockers! Possible last zone.", R.game.world.CurrentZone.Shape.config.name);
            return;
        }

        blocker.Tasks.Clear();
        blocker.Locator.RebuildTasks(blocker.Tasks);
        SceneObj<GamePanel>.SceneInstance.SetNextZone(blocker, false);
    }

    public void timeX01()
    {
        ChangeTime(0.1f);
    }

    public void timeX05()
    {
        ChangeTime(0.5f);
    }

    public void timeX1()
    {
        ChangeTime(1.0f);
    }

    public void timeX2()
    {
        ChangeTime(2.0f);
    }

    public void timeX5()
    {
        ChangeTime(5.0f);
    }

    public void timeX10()
    {
        ChangeTime(10.0f);
    }

    void ChangeTime(float x)
    {
        // Sets the global time scale, so 0.1 runs every time-scaled system at a tenth of normal
        // speed and 1 restores normal speed.
        Time.timeScale = x;
    }
}
