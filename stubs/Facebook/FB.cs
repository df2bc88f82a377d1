// Stand-in for the Facebook SDK: a logged purchase is recorded and written to the log.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        public static readonly List<string> Purchases = new List<string>();

        public static void LogPurchase(float price, string currency, Dictionary<string, object> parameters)
        {
            var entry = string.Format("{0} {1} {2}", price, currency, string.Join(",", parameters.Values));
            Purchases.Add(entry);
            Debug.Log("facebook: purchase " + entry);
        }
    }
}
