/*
 * Loads compressed, protobuf-serialized localization tables and serves texts by integer key. Init
 * creates the shared serializer, records the bundled English data version and loads the English
 * table. SetLanguage validates a code, loads that language and stores it, then relocalizes game
 * data and raises OnUpdate. LoadLanguage first tries an updated file in the temporary cache path
 * and deletes it if it cannot be read, is empty or carries another data version; otherwise it uses
 * the bundled resource. Get prefers the current language's non-empty text, then English, then a
 * fixed marker.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DriftwoodIsland.Data;

/// <summary>
/// Holds the current language's texts and English texts kept as the fallback. Get or SetLanguage fills
/// the English texts on first use.
/// </summary>
public static class Localization
{
    public const string LANGUAGE_ENGLISH = "en";
    public const string LANGUAGE_GERMAN = "de";
    public const string LANGUAGE_SPANISH = "es";
    public const string LANGUAGE_FRENCH = "fr";
    public const string LANGUAGE_ITALIAN = "it";
    public const string LANGUAGE_PORTOGUESE = "pt";
    public const string LANGUAGE_RUSSIAN = "ru";
    public const string LANGUAGE_TURKISH = "tr";
    public const string LANGUAGE_KOREAN = "ko";

    public const string DEFAULT = LANGUAGE_ENGLISH;

    /// <summary>
    /// Each read builds a new list holding only Korean, so a caller's changes never reach later
    /// reads.
    /// </summary>
    public static List<string> REPLACABLE
    {
        get
        {
            return new List<string> { LANGUAGE_KOREAN };
        }
    }

    /// <summary>
    /// Maps a language code to a font name; like REPLACABLE, every read builds a fresh dictionary.
    /// </summary>
    public static Dictionary<string, string> FontDict
    {
        get
        {
            return new Dictionary<string, string> {
            { LANGUAGE_KOREAN, "korean_font" },
        };
        }
    }

    /// <summary>
    /// Table for the current language, set only by SetLanguage after a successful load.
    /// </summary>
    private static Localizations.LocalizationData texts;
    /// <summary>
    /// English fallback table; null until Init loads it, and reset to null by a forced English
    /// reload.
    /// </summary>
    private static Localizations.LocalizationData textsDefault;

    /// <summary>
    /// Shared by GetVersion and LoadLanguage, so both depend on Init having created it first.
    /// </summary>
    private static LocalizationUpdateSerializer serializer;

    /// <summary>
    /// Raised at the end of every successful SetLanguage; Localize components listen to it to
    /// redraw their text.
    /// </summary>
    public static UnityEngine.Events.UnityEvent OnUpdate = new UnityEngine.Events.UnityEvent();

    /// <summary>
    /// Only the keys are read here, as the set of codes that ValidateCode accepts.
    /// </summary>
    public static Dictionary<string, int> languages = new Dictionary<string, int> {
        { LANGUAGE_ENGLISH, 197 },
        { LANGUAGE_GERMAN, 198 },
        { LANGUAGE_SPANISH, 199 },
        { LANGUAGE_FRENCH, 200 },
        { LANGUAGE_ITALIAN, 201 },
        { LANGUAGE_PORTOGUESE, 202 },
        { LANGUAGE_RUSSIAN, 678 },
        { LANGUAGE_TURKISH, 679 },
        { LANGUAGE_KOREAN, 746 },
    };

    /// <summary>
    /// Maps the device language to a supported code; any language not listed gives English.
    /// </summary>
    public static string GetLocale()
    {
        string locale = null;

        switch (Application.systemLanguage)
        {
            case SystemLanguage.English:    locale = LANGUAGE_ENGLISH; break;
            case SystemLanguage.French:     locale = LANGUAGE_FRENCH; break;
            case SystemLanguage.Italian:    locale = LANGUAGE_ITALIAN; break;
            case SystemLanguage.German:     locale = LANGUAGE_GERMAN; break;
            case SystemLanguage.Spanish:    locale = LANGUAGE_SPANISH; break;
            case SystemLanguage.Portuguese: locale = LANGUAGE_PORTOGUESE; break;
            case SystemLanguage.Russian:    locale = LANGUAGE_RUSSIAN; break;
            case SystemLanguage.Turkish:    locale = LANGUAGE_TURKISH; break;
            case SystemLanguage.Korean:     locale = LANGUAGE_KOREAN; break;
            default:                        locale = LANGUAGE_ENGLISH; break;
        }
        return locale;
    }

    /// <summary>
    /// Null until Init or a successful SetLanguage runs; Init sets it to English only while it is
    /// still null.
    /// </summary>
    private static string _currentCode = null;
    public static string currentCode { get { return _currentCode; } }
    /// <summary>
    /// Data version of the bundled English table, read in Init; a cached update must match it to be
    /// used.
    /// </summary>
    public static string currentVersion = null;

    /// <summary>
    /// Reads from the current table, then the English one, and gives 0 when neither is loaded.
    /// </summary>
    public static int revision
    {
        get
        {
            if (texts != null)
                return texts.Revision;
            else if (textsDefault != null)
                return textsDefault.Revision;
            return 0;
        }
    }

    public static string versionData
    {
        get
        {
            if (texts != null)
                return texts.DataVersion;
            else if (textsDefault != null)
                return textsDefault.DataVersion;
            return null;
        }
    }

    /// <summary>
    /// Returns early once English is loaded. If English fails to load, textsDefault stays null and
    /// the next Get or SetLanguage runs Init again.
    /// </summary>
    public static void Init()
    {
        if (textsDefault != null) return;

        serializer = new LocalizationUpdateSerializer();
        // When a stored type name cannot be resolved, it is split on ", " and only the first two
        // parts (type and assembly) are kept. Version and the later parts are dropped, so the type
        // resolves against the loaded assembly.
        serializer.DynamicTypeFormatting += (object sender, ProtoBuf.Meta.TypeFormatEventArgs args) =>
            {
                if (args.Type == null)
                {
                    var parts = args.FormattedName.Split(new string[] { ", " }, System.StringSplitOptions.None);
                    var t = System.Type.GetType(parts[0] + ", " + parts[1]);
                    args.Type = t;
                }
            };

        if (_currentCode == null) _currentCode = LANGUAGE_ENGLISH;

        // Must run after the serializer exists, because GetVersion deserializes with it, and
        // before LoadLanguage, which compares cached files with this version.
        currentVersion = GetVersion();

        var lang = LoadLanguage(LANGUAGE_ENGLISH);
        if (lang == null) return;

        textsDefault = lang;
    }

    /// <summary>
    /// Reads only the bundled English resource and never a cached update; any failure, including a
    /// missing resource, yields null.
    /// </summary>
    public static string GetVersion()
    {
        string version = null;
        try
        {
            byte[] data = CLZF2.Decompress(Resources.Load<TextAsset>(string.Format("localization/lang_{0}", LANGUAGE_ENGLISH)).bytes);
            if (data == null)
                return version;
            else
            {
                using (MemoryStream stream = new MemoryStream(data))
                {
                    Localizations.LocalizationData texts = serializer.Deserialize(stream, null, typeof(Localizations.LocalizationData)) as Localizations.LocalizationData;
                    version = texts.DataVersion;
                }
            }
        }
        catch
        {
            version = null;
        }
        return version;
    }

    /// <summary>
    /// Returns the table for CODE, or null. A cached update wins only if it deserializes, has
    /// entries and matches currentVersion.
    /// </summary>
    public static Localizations.LocalizationData LoadLanguage(string CODE)
    {
        bool UseLocalUpdate = true;

        Localizations.LocalizationData txt_new = null;

        // Example: code "fr" reads lang_fr.bytes under the temporary cache path, and the fallback
        // loads resource localization/lang_fr.
        string pathLocal = string.Format("{0}/lang_{1}.bytes", Application.temporaryCachePath, CODE);
        if (UseLocalUpdate)
        {
            try
            {
                byte[] data = null;
                if (File.Exists(pathLocal))
                {
                    data = File.ReadAllBytes(pathLocal);
                    if (data == null)
                    {
                        Debug.LogError("Cannot load updated Language: " + CODE + ". Deleting file...");
                        File.Delete(pathLocal);
                    }
                    else
                    {
                        data = CLZF2.Decompress(data);
                        using (MemoryStream stream = new MemoryStream(data))
                        {
                            txt_new = serializer.Deserialize(stream, null, typeof(Localizations.LocalizationData)) as Localizations.LocalizationData;
                            // A cache written for another data version than the bundled English
                            // one is deleted, so the bundled table is used instead.
                            if (txt_new.Entries == null || txt_new.Entries.Count == 0 || txt_new.DataVersion != currentVersion)
                            {
                                txt_new = null;
                                Debug.LogWarning("Error: Updated language is empty/old. Deleting file...");
                                File.Delete(pathLocal);
                            }
                            else
                            {
                                return txt_new;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any read or parse failure deletes the cached file and moves on to the bundled
                // resource.
                Debug.LogWarning("Error loading updated language: " + ex.StackTrace);
                File.Delete(pathLocal);
            }
        }

        try
        {
            // The bundled fallback has no version check, only the non-empty check below.
            byte[] data = CLZF2.Decompress(Resources.Load<TextAsset>(string.Format("localization/lang_{0}", CODE)).bytes);
            if (data == null)
            {
                Debug.LogError("Cannot load Language: " + CODE);
                return null;
            }
            using (MemoryStream stream = new MemoryStream(data))
            {
                txt_new = serializer.Deserialize(stream, null, typeof(Localizations.LocalizationData)) as Localizations.LocalizationData;
                // An empty table counts as a failed load, so SetLanguage keeps the previous
                // language.
                if (txt_new.Entries == null || txt_new.Entries.Count == 0)
                {
                    txt_new = null;
                }
            }
        }
        catch (ProtoBuf.ProtoException exc)
        {
            Debug.LogException(exc);
            txt_new = null;
        }
        catch (System.IO.EndOfStreamException exc)
        {
            Debug.LogException(exc);
            txt_new = null;
        }
        catch (System.Exception exc)
        {
            Debug.LogException(exc);
            txt_new = null;
        }
        return txt_new;
    }

    /// <summary>
    /// Null, empty or unknown codes become English; for example "xx" gives "en".
    /// </summary>
    private static string ValidateCode(string CODE)
    {
        string NEW_CODE = LANGUAGE_ENGLISH;

        List<string> keys = languages.Keys.ToList();
        if (!string.IsNullOrEmpty(CODE) && keys.Contains(CODE))
            NEW_CODE = CODE;
        return NEW_CODE;
    }

    public static void SetLanguage(string CODE, bool FORCE_RELOAD = false)
    {
        // Compares the raw code before validation, so an unknown code that differs from the
        // current one still reloads, as English.
        if (!FORCE_RELOAD && _currentCode == CODE) return;

        CODE = ValidateCode(CODE);

        Debug.Log("loading language " + CODE);

        if (textsDefault == null)
            Init();

        // On a failed load nothing changes: texts, the current code and listeners are all left as
        // they were.
        var lang = LoadLanguage(CODE);
        if (lang == null) return;

        texts = lang;
        _currentCode = CODE;

        // Dropping the English texts makes the next Get or SetLanguage run Init and reload them.
        if (FORCE_RELOAD && CODE == LANGUAGE_ENGLISH)
            textsDefault = null;

        // Game data is relocalized before listeners are notified, and the game refreshes only when
        // it is ready.
        if (Collection.IsGameDataLoaded)
        {
            Collection.Factory.Localize(Collection.GameData);
            if (DriftwoodIsland.Game.IsReady)
                DriftwoodIsland.Game.Instance.Refresh();
        }

        OnUpdate.Invoke();
    }

    public static string Get(int KEY)
    {
        if (textsDefault == null)
            Init();

        // The current table is skipped while the code is English, so English reads go straight to
        // the fallback table.
        if (_currentCode != LANGUAGE_ENGLISH && texts.Entries.ContainsKey(KEY))
        {
            string localizedText = texts.Entries[KEY];
            if (!string.IsNullOrEmpty(localizedText))
                return localizedText;
        }
        if (!textsDefault.Entries.ContainsKey(KEY))
        {
            Debug.LogWarning("Missing translation for default language: " + LANGUAGE_ENGLISH + ", id: " + KEY + ". Returning N/A.");
            return Localization.NA;
        }
        return textsDefault.Entries[KEY];
    }

    /// <summary>
    /// Returned by Get for keys missing from the English table.
    /// </summary>
    const string NA = "NA";
}
