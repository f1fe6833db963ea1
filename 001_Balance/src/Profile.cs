/*
 * Adds up wall-clock time for each named section and logs a breakdown. Interval closes the open
 * section, adding its milliseconds to that name's total, and opens the next one; IntervalEnd
 * closes a section without opening another. Report logs the time since Start and each section's
 * share, largest first, then clears the totals but keeps the start time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class Profile
{
    static DateTime totalStart = DateTime.Now;
    static string measureName = string.Empty;
    static DateTime measureStart;
    static Dictionary<string, double> measureTimes = new Dictionary<string, double>();

    public static void Interval(string name)
    {
        var now = DateTime.Now;
        if (measureName != string.Empty)
        {
            if (!measureTimes.ContainsKey(measureName))
                measureTimes.Add(measureName, 0);
            measureTimes[measureName] += (now - measureStart).TotalMilliseconds;
        }
        measureName = name;
        measureStart = DateTime.Now;
    }

    public static void IntervalEnd()
    {
        Interval(string.Empty);
    }

    public static void Start()
    {
        totalStart = DateTime.Now;
    }

    public static void Report()
    {
        var total = (DateTime.Now - totalStart).TotalMilliseconds;

        var log = @"Total: " + total + "\n\r";
        foreach (var item in measureTimes.OrderBy(x => -x.Value).ToList())
        {
            // The share is a whole percent padded to three characters; 50 ms out of 200 gives "
            // 25".
            var key = ((int)(item.Value / total * 100)).ToString();
            while (key.Length < 3)
                key = " " + key;
            log += "\t[" + key + "%]" + item.Key + " : " + item.Value + " ms\n\r";
        }
        measureTimes.Clear();

        LogModule<LogModuleConfigs.Global>.w(log);
    }
}
