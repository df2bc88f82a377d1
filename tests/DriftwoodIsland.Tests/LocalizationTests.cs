/*
 * Checks text lookup: the locale comes from the UI culture, and a missing German text falls back
 * to English and then to "NA". Switching language relocalizes game data and raises OnUpdate,
 * labels with a Localize component follow the language, and a cached language file replaces the
 * shipped texts only in some cases. Every case starts with Scene.Boot, which resets the static
 * state. The cache case also clears Localization's private fields by reflection, so no texts are
 * loaded before the language is set.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DriftwoodIsland.Data;
using Localizations;
using ProtoBuf;
using UnityEngine;
using Xunit;

public class LocalizationTests
{
    [Fact]
    public void TextsByIdFallBackToEnglishAndNA()
    {
        Scene.Boot();
        // A de-DE culture yields the two-letter code "de", which is then applied as the language.
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("de-DE");
        Assert.Equal("de", Localization.GetLocale());
        Localization.SetLanguage(Localization.GetLocale());

        Assert.Equal("Willkommen auf der Treibholzinsel", Localization.Get(1000));
        // Id 1019 has no German text, so under German it comes back in English; an id missing from
        // both tables gives "NA".
        Assert.Equal("Deep quarry", Localization.Get(1019));
        Assert.Equal("Quarry", Localization.Get(1018));
        Assert.Equal("NA", Localization.Get(424242));
        Assert.Equal(3, Localization.revision);
        Assert.Equal("1.0.0", Localization.versionData);
    }

    [Fact]
    public void SwitchRelocalizesGameDataBeforeOnUpdateAndKeepsLanguageOnFailure()
    {
        Scene.Boot();
        var names = new List<string>();
        // The listener reads a resource name, so the recorded names show the game data is already
        // relocalized by the time OnUpdate fires.
        Localization.OnUpdate.AddListener(() => names.Add(Collection.GetObject<Resource>("resource_wood").Name));

        Localization.SetLanguage("de");
        Localization.SetLanguage("xx");
        Localization.SetLanguage("de");
        Localization.SetLanguage("fr");

        // Four switches raise three events: "xx" yields the English name, while "fr" raises
        // nothing and leaves "de" current along with its texts.
        Assert.Equal(new[] { "Holz", "Wood", "Holz" }, names);
        Assert.Equal("de", Localization.currentCode);
        Assert.Equal("Holz", Localization.Get(1003));
    }

    [Fact]
    public void LabelShowsItsTextFormattedAndFollowsTheLanguage()
    {
        var title = Scene.Boot();
        Assert.Equal("Welcome to Driftwood Island", title.text);

        title.GetComponent<Localize>().SetFormat("<b>{0}</b>");
        Localization.SetLanguage("de");
        Assert.Equal("<b>Willkommen auf der Treibholzinsel</b>", title.text);

        // SetText replaces the id, and the earlier format is not kept, as the plain "Holz" shows.
        title.GetComponent<Localize>().SetText(1003);
        Assert.Equal("Holz", title.text);

        // The scene is gone: its label no longer follows the language.
        Engine.Reset();
        Localization.SetLanguage("en");
        Assert.Equal("Holz", title.text);
    }

    [Theory]
    [InlineData("1.0.0", 1, true)]
    [InlineData("0.9.0", 1, false)]
    [InlineData("1.0.0", 0, false)]
    [InlineData(null, 0, false)]
    public void CachedUpdateIsUsedOnlyWhenCurrent(string version, int entries, bool used)
    {
        Scene.Boot();
        Directory.CreateDirectory(Application.temporaryCachePath);
        var path = Path.Combine(Application.temporaryCachePath, "lang_de.bytes");
        var texts = new LocalizationData { DataVersion = version };
        for (int i = 0; i < entries; i++)
            texts.Entries[1003] = "Treibholz";
        // With no version the file holds a short byte run in place of packed data; a file whose
        // data is not used is expected to be deleted, and a used one stays.
        File.WriteAllBytes(path, version == null ? new byte[] { 200, 1, 2 } : Lzf(texts));
        // A new process where no text was asked for before the language is set.
        foreach (var field in new[] { "serializer", "texts", "textsDefault", "_currentCode" })
            Scene.Static(typeof(Localization), field).SetValue(null, null);

        Localization.SetLanguage("de", true);

        // Only version "1.0.0" with an entry replaces the shipped German text; an older version,
        // an empty table or unreadable bytes leave "Holz".
        Assert.Equal(used ? "Treibholz" : "Holz", Localization.Get(1003));
        Assert.Equal(used, File.Exists(path));
    }

    /// <summary>
    /// The data in LZF form, as literal runs only.
    /// </summary>
    static byte[] Lzf(LocalizationData texts)
    {
        var stream = new MemoryStream();
        Serializer.Serialize(stream, texts);
        var data = stream.ToArray();
        var packed = new List<byte>();
        // Emits one literal run per 32 bytes, each a header of run length minus one followed by
        // the bytes; 70 bytes give runs of 32, 32 and 6 with headers 31, 31 and 5, 73 bytes in
        // all.
        for (int i = 0; i < data.Length; i += 32)
        {
            var run = System.Math.Min(32, data.Length - i);
            packed.Add((byte)(run - 1));
            packed.AddRange(new System.ArraySegment<byte>(data, i, run));
        }
        return packed.ToArray();
    }
}
