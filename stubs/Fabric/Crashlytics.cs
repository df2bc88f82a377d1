// Stand-in for Crashlytics: a logged message is recorded and written to the log.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public static readonly List<string> Logs = new List<string>();

        public static void Log(string message)
        {
            Logs.Add(message);
            Debug.Log("crashlytics: " + message);
        }
    }
}
