/*
 * Renders one log row as a coloured one-letter level tag, the formatted time and the message, all
 * inside a rich-text colour tag and cut to strLength characters. It keeps the event and the
 * IReporterUI that supplied it, so OnClick can hand the event back for the details panel.
 */
using EnhancedUI.EnhancedScroller;
using System.Text;
using UnityEngine.UI;
using UnityEngine;

public interface IReporterUI
{
    void ShowReporterLogDetails(ref LogEvent log);
}

public class ReporterUILogElement : EnhancedScrollerCellView
{
    [SerializeField] protected Button button;
    [SerializeField] protected Text text;
    [SerializeField] protected int strLength;

    private LogEvent log;
    private IReporterUI reporterUI;

    public void SetData(LogEvent log, IReporterUI reporterUI)
    {
        this.log = log;
        this.reporterUI = reporterUI;

        var sb = new StringBuilder();

        switch (log.logLevel)
        {
            case LogLevel.Fatal:
                sb.Append("<color=#ff6060ff>F");
                break;

            case LogLevel.Error:
                sb.Append("<color=#ff9090ff>E");
                break;

            case LogLevel.Warning:
                sb.Append("<color=#cdcd00ff>W");
                break;

            case LogLevel.Info:
                sb.Append("<color=white>I");
                break;

            case LogLevel.Debug:
            // Debug and Verbose share the "D" tag, and any other level shows "?".
            case LogLevel.Verbose:
                sb.Append("<color=white>D");
                break;

            default:
                sb.Append("<color=white>?");
                break;
        }

        sb.Append(' ');
        sb.Append(log.FormatTime());
        sb.AppendFormat(" : {0}", log.message);
        sb.Append("</color>");
        

        var str = sb.ToString();
        // The length includes the colour markup, so strLength limits the raw rich-text string
        // before the closing colour tag, not the visible text.
        if (str.Length <= strLength)
        {
            text.text = str;
        }
        else
        {
            text.text = str.Substring(0, Mathf.Min(strLength, str.Length - "</color>".Length)) + "</color>";
        }
    }

    public void OnClick()
    {
        reporterUI.ShowReporterLogDetails(ref log);
    }
}
