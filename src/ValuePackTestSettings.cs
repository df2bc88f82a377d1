/*
 * The list of value pack ids on offer; ValuePackManager reads it from JSON and falls back to
 * DefaultSettings when the setting is missing or unreadable.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The value packs on offer, by game data id; stored as JSON under GlobalSettings.VALUE_PACK_TEST.
/// </summary>
[Serializable]
public class ValuePackTestSettings
{
    /// <summary>
    /// JsonUtility fills this public field by name, so the JSON key must be "packs"; an id with no
    /// game data object is skipped by GetValuePackBySku.
    /// </summary>
    public List<string> packs = new List<string>();

    /// <summary>
    /// Each read builds a new object, and the initializer below adds to that object's own new list,
    /// so a caller changing it leaves later defaults unchanged.
    /// </summary>
    public static ValuePackTestSettings DefaultSettings
    {
        get
        {
            return new ValuePackTestSettings
            {
                packs =
                {
                    "valuepack_first",
                    "valuepack_first_discount",
                    "valuepack_first_weak",
                    "valuepack_first_weak_discount",
                    "valuepack_second",
                    "valuepack_second_discount",
                    "valuepack_third",
                    "valuepack_third_discount",
                    "valuepack_fourth",
                    "valuepack_fourth_discount",
                    "valuepack_fifth",
                    "valuepack_fifth_discount",
                    "valuepack_sixth",
                    "valuepack_sixth_discount",
                    "valuepack_seventh",
                    "valuepack_seventh_discount",
                    "valuepack_eighth",
                    "valuepack_eighth_discount",
                    "valuepack_ninth",
                    "valuepack_ninth_discount",
                    "valuepack_ninth_weak",
                    "valuepack_ninth_weak_discount"
                }
            };
        }
    }
}
