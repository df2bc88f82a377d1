using System;
using DriftwoodIsland.Data;
using UnityEngine;

/// <summary>
/// Grants the value packs that the settings offer when one is bought; the offer follows the settings.
/// </summary>
public class ValuePackManager : MonoBehaviour
{
    public static ValuePackManager instance;

    ValuePackTestSettings settings = ValuePackTestSettings.DefaultSettings;

    void Awake()
    {
        instance = this;
        GlobalSettings.OnUpdate.AddListener(Refresh);
    }

    /// <summary>
    /// Reads the offer from the settings; unreadable settings fall back to the default offer.
    /// </summary>
    public void Refresh()
    {
        try
        {
            settings = JsonUtility.FromJson<ValuePackTestSettings>(GlobalSettings.GetString(GlobalSettings.VALUE_PACK_TEST)) ?? ValuePackTestSettings.DefaultSettings;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            settings = ValuePackTestSettings.DefaultSettings;
        }
    }

    public ValuePack GetValuePackBySku(string sku)
    {
        foreach (var id in settings.packs)
        {
            var pack = Collection.GetObject<ValuePack>(id);
            if (pack != null && pack.Sku == sku)
                return pack;
        }
        return null;
    }

    public void OnPurchase(bool success, ValuePack pack)
    {
        if (!success)
            return;
        Gain.Parse(Collection.Factory.CreateXmlString(pack.Gain), pack);
        Debug.Log("value pack granted: " + pack.Id);
    }
}
