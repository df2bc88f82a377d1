/*
 * Older Unity-serialized localization asset with a revision, data version, language code and
 * parallel key and value lists; its texts dictionary is not serialized.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LocalizationDataOld : ScriptableObject
{
    public int revision;
    public string version_data = string.Empty;
    public string languageCode;
    public List<int> keys = new List<int>();
    public List<string> values = new List<string>();
    [System.NonSerialized]
    public Dictionary<int, string> texts;
}
