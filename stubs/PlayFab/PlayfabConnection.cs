// Stand-in for the PlayFab connection: server time is this machine's clock, title data is what a
// caller handed it (empty by default), and CanSave switches cloud saving.
using System;
using System.Collections.Generic;

public class PlayfabConnection
{
    public static Dictionary<string, string> TitleData = new Dictionary<string, string>();

    public bool CanSave = true;

    public DateTime ServerTime { get { return DateTime.UtcNow; } }
}
