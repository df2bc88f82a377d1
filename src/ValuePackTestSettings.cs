using System;
using System.Collections.Generic;

/// <summary>
/// The value packs on offer, by game data id; stored as JSON under GlobalSettings.VALUE_PACK_TEST.
/// </summary>
[Serializable]
public class ValuePackTestSettings
{
    public List<string> packs = new List<string>();

    public static ValuePackTestSettings DefaultSettings
    {
        get
        {
            return new ValuePackTestSettings { packs = { "valuepack_first", "valuepack_first_discount" } };
        }
    }
}
