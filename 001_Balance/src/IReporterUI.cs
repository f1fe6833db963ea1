/// <summary>
/// UI that shows the details of one logged event, passed by reference.
/// </summary>
public interface IReporterUI
{
    void ShowReporterLogDetails(ref LogEvent log);
}
