// Stand-in for the Kongregate SDK: its analytics (the resources a caller handed it, and the events
// it was sent) and its store connection, whose receipt verification always answers unverified.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Kongregate
{
    public interface IAnalytics
    {
        int GetResourceAsInt(string resource, string attribute, int defaultValue);
        string GetResourceAsString(string resource, string attribute, string defaultValue);
    }

    public class Analytics : IAnalytics
    {
        public static Analytics Instance = new Analytics();

        Dictionary<string, Dictionary<string, string>> resources = new Dictionary<string, Dictionary<string, string>>();
        public readonly List<string> Events = new List<string>();
        public event Action ResourcesUpdated;

        /// <summary>
        /// The resources arrive from the analytics service: here, from whoever calls this.
        /// </summary>
        public void SetResources(Dictionary<string, Dictionary<string, string>> resources)
        {
            this.resources = resources;
            ResourcesUpdated?.Invoke();
        }

        public int GetResourceAsInt(string resource, string attribute, int defaultValue)
        {
            int value;
            return int.TryParse(GetResourceAsString(resource, attribute, null), out value) ? value : defaultValue;
        }

        public string GetResourceAsString(string resource, string attribute, string defaultValue)
        {
            Dictionary<string, string> attributes;
            string value;
            return resources.TryGetValue(resource, out attributes) && attributes.TryGetValue(attribute, out value) ? value : defaultValue;
        }

        public void AddEvent(string name)
        {
            Events.Add(name);
            Debug.Log("analytics event: " + name);
        }
    }
}

public class KongregateConnection
{
    readonly Action<object, bool> onVerifyReceipt;
    object purchasing;

    /// <summary>
    /// onVerifyReceipt gets the product of the purchase under way and the verification's answer.
    /// </summary>
    public KongregateConnection(Action<object, bool> onVerifyReceipt)
    {
        this.onVerifyReceipt = onVerifyReceipt;
    }

    public void Purchase(object product)
    {
        purchasing = product;
        Debug.Log("kongregate: purchase started");
    }

    public void PurchaseFailed(object product, string reason)
    {
        Debug.Log("kongregate: purchase failed, " + reason);
    }

    public bool CheckAndroidReciept(string json)
    {
        return !string.IsNullOrEmpty(json);
    }

    public void PurchaseSuccessNoReceipt(object product)
    {
        Debug.Log("kongregate: purchase without receipt");
    }

    public void VerifyReceiptAndroid(string json, string signature)
    {
        Debug.Log("kongregate: receipt unverified");
        onVerifyReceipt(purchasing, false);
    }
}
