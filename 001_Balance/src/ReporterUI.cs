/*
 * Collects every log event raised through Logger into a list and feeds that list to an
 * EnhancedScroller as fixed-height rows. Each frame, Update refreshes the persistent player id
 * line when it is enabled. While the reporter view is open, Update reloads the scroller whenever
 * logs have arrived since the last check and keeps the view pinned to the newest entry.
 * prevLogsCount records how many logs have been taken in, and the counter text shows how many have
 * arrived beyond that. Clicking a row calls ShowReporterLogDetails through IReporterUI, which
 * fills the details panel with the level, time, message and stack trace.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using UnityEngine;

public class ReporterUI : SingletonComponent<ReporterUI>, IEnhancedScrollerDelegate, IReporterUI
{
    /// <summary>
    /// PlayerPrefs key whose value 1 turns on the persistent debug line in the editor.
    /// </summary>
    private const string kShowPersistentDebugInfoKey = "reporter.ui.show.persistent.debug.info";
    #region Inspector

    [SerializeField] protected GameObject reporterView;

    [SerializeField] protected GameObject persistentDebugView;
    [SerializeField] protected Text persistentDebugText;

    [SerializeField] protected Toggle appendToggle;
    [SerializeField] protected Text appendCntText;

    [SerializeField] protected Toggle detailsToggle;
    [SerializeField] protected Text infoText;

    [SerializeField] protected EnhancedScroller logsScroller;

    [SerializeField] protected ScrollRect detailsScrollRect;
    [SerializeField] protected Text detailsText;

    [SerializeField] protected ReporterUILogElement logElementPrefab;

    [SerializeField] protected SystemInfoUI systemInfoUi;
    [SerializeField] protected AssetBundlesInfoUI assetBundlesInfoUi;
    [SerializeField] protected int numOfCircleToShow = 2;
    [SerializeField] protected float logCellSize;
    #endregion

    /// <summary>
    /// When false, Update skips AppendLogs, so prevLogsCount stays put and the counter shows the
    /// growing backlog.
    /// </summary>
    private bool append = true;
    /// <summary>
    /// Number of logs already taken in by the scroller; only GetNewLogsRange advances it.
    /// </summary>
    private int prevLogsCount;
    /// <summary>
    /// Every received event is kept here for the component's lifetime, and nothing in this class
    /// removes entries.
    /// </summary>
    private List<LogEvent> logs;

    /// <summary>
    /// Extra key/value lines for the info text; the "PlayerUuid" key also feeds the persistent
    /// debug line.
    /// </summary>
    public Dictionary<string, string> AdditionalInfo { get; private set; }

    private List<Vector2> gestureDetector = new List<Vector2>();
    private Vector2 gestureSum = Vector2.zero;
    private float gestureLength;
    private int gestureCount;

    private bool ShouldShowPersistentDebugInfo
    {
        get
        {
            // In debug builds on a device this is always true; in the editor it needs the
            // PlayerPrefs key set to 1, and the default is 0, which hides the line.
            return Debug.isDebugBuild && (!Application.isEditor || PlayerPrefs.GetInt(kShowPersistentDebugInfoKey, 0) == 1);
        }
    }

    protected override void AwakeSingleton()
    {
        // The list is created before subscribing, so OnLog never adds to a null list; release
        // builds never subscribe and record nothing.
        logs = new List<LogEvent>();
        AdditionalInfo = new Dictionary<string, string>();

        if (Debug.isDebugBuild)
        {
          Logger.OnLogEvent += OnLog;
        }
    }

    private void Start()
    {
        if (Debug.isDebugBuild && logsScroller != null)
        {
            // The delegate is assigned in Start, after AwakeSingleton has created the logs list
            // that the scroller's callbacks read.
            logsScroller.Delegate = this;
        }
    }
    
    private IEnumerator logtest()
    {
        while(true)
        {
            LogModule<LogModuleConfigs.Global>.i("test: {0}", Time.time);
            yield return new WaitForSeconds(0.1f);
        }
    }

    private void OnLog(ref LogEvent logEvent)
    {
        // Logs are stored even while the view is hidden, so opening it later shows the full
        // history.
        logs.Add(logEvent);

        if (Debug.isDebugBuild && logEvent.logLevel == LogLevel.Fatal)
        {
            Show(stopAppend: true);
        }
    }

    #region UI Callbacks

    public void OnAppendToggle(bool set)
    {
        append = set;
    }

    public void OnDetailsToggle(bool set)
    {
        detailsScrollRect.gameObject.SetActive(set);
    }

    public void OnSystemInfo()
    {
        systemInfoUi.gameObject.SetActive(true);
    }

    public void OnAssetBundlesInfo()
    {
        assetBundlesInfoUi.gameObject.SetActive(true);
    }

    public void Show(bool stopAppend = false)
    {
        if (reporterView.activeSelf)
        {
            return;
        }

        if (stopAppend)
        {
            appendToggle.isOn = false;
        }

        SetInfo();
        reporterView.SetActive(true);
    }

    public void Hide()
    {
        if (!reporterView.activeSelf)
        {
            return;
        }

        reporterView.SetActive(false);
    }

    #endregion

    private void SetInfo()
    {
        var sb = new StringBuilder();
        sb.AppendFormat("App: {0}. Version: {1}. Short version: {2}", GameApplication.AppIdentifier, GameApplication.Version, GameApplication.ShortVersion);
        sb.AppendLine();
        sb.AppendFormat("Asset bundles: {0}", AssetBundleAccessor.Instance.AssetBundlesSourceWithVersion);
        foreach (var kv in AdditionalInfo)
        {
            sb.AppendLine();
            sb.AppendFormat("{0}: {1}", kv.Key, kv.Value);
        }
        infoText.text = sb.ToString();
    }

    private void UpdatePersistentDebugInfo()
    {
        var sb = new StringBuilder();
        if (AdditionalInfo.ContainsKey("PlayerUuid"))
        {
            sb.AppendFormat("uuid:{0};", AdditionalInfo["PlayerUuid"]);
        }

        persistentDebugText.text = sb.ToString();
    }

    private struct Range
    {
        public int first;
        public int last;

        /// <summary>
        /// Last is exclusive, so first 3 and last 7 give 4 new logs.
        /// </summary>
        public int count { get { return last - first; } }
    }

    private void Update()
    {
        if (Debug.isDebugBuild)
        {
            // This is re-read every frame, so changing the PlayerPrefs key takes effect without a
            // restart.
            persistentDebugView.SetActive(ShouldShowPersistentDebugInfo);
            if (ShouldShowPersistentDebugInfo)
            {
                UpdatePersistentDebugInfo();
            }
        }

        if (!reporterView.activeSelf && isGestureDone())
        {
            Show();
        }

        // The rest of Update runs only while the view is open.
        if (!reporterView.activeSelf)
        {
            return;
        }

        if (append)
        {
            AppendLogs();
        }
        // "+#;-#;0" prints positive values as "+5" and zero as "0". With append on, AppendLogs has
        // just set prevLogsCount to logs.Count, so this shows "0".
        appendCntText.text = (logs.Count - prevLogsCount).ToString("+#;-#;0");
    }

    public void AppendLogs()
    {
        // Calling this marks the logs as taken in, even when logsScroller is null.
        var range = GetNewLogsRange();
        if (range.count == 0)
        {
            return;
        }

        if (logsScroller != null)
        {
            // ReloadData rebuilds every row from GetNumberOfCells, not just the new range. A
            // normalized position of 0 scrolls to the bottom, where the newest log is.
            logsScroller.ReloadData();
            logsScroller.ScrollRect.verticalNormalizedPosition = 0;
        }
    }

    private Range GetNewLogsRange()
    {
        var prevCnt = prevLogsCount;
        // For example, with prevLogsCount 3 and 7 logs this returns {3,7} and stores 7. The next
        // call with no new logs returns a count of 0.
        prevLogsCount = logs.Count;

        return new Range() { first = prevCnt, last = logs.Count };
    }

    public void ShowReporterLogDetails(ref LogEvent log)
    {
        detailsToggle.isOn = true;

        var sb = new StringBuilder();
        sb.AppendFormat("{0} @ {1}", log.logLevel.ToString(), log.FormatTime());
        sb.AppendLine();
        sb.Append(log.message);
        sb.AppendLine();
        sb.AppendLine("[Stacktrace]");
        sb.Append(log.stackTrace);
        detailsText.text = sb.ToString();
    }

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return logs.Count;
    }

    /// <summary>
    /// Every row has the same height, logCellSize.
    /// </summary>
    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return logCellSize;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // The scroller hands back a recycled instance of the prefab, and SetData overwrites
        // whatever it showed before.
        var cellView = scroller.GetCellView(logElementPrefab) as ReporterUILogElement;
        cellView.SetData(logs[dataIndex], this);

        return cellView;
    }

    private bool isGestureDone()
    {
        return false;
    }
}
