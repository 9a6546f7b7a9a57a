using System.Collections.Generic;

/// <summary>
/// The short messages shown over a character, newest last.
/// </summary>
public class Status
{
    public readonly List<string> reports = new List<string>();

    public void ReportQuick(string text)
    {
        reports.Add(text);
    }
}
