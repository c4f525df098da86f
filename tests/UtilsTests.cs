/*
 * Tests for the BRAVOLIA_Utils helpers: number and money formatting, colour and hex conversion,
 * clamped or wrapped array access, tab-separated text read into a dictionary and parsed with
 * TrySet, and JSON saves to persistent files. The constructor pins the culture so the expected
 * separators hold.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

public class UtilsTests
{
    public UtilsTests()
    {
        // xUnit builds a new instance for each test, so every test starts in en-US, even after one
        // switches culture.
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
    }

    [Fact]
    public void FormatNumber_groupsThousands_andFormatMoneyUsesItsTemplate()
    {
        Assert.Equal("1,234,567", BRAVOLIA_Utils.FormatNumber(1234567));
        Assert.Equal("$1,234", BRAVOLIA_Utils.FormatMoney(1234));
        Assert.Equal("5 coins", BRAVOLIA_Utils.FormatMoney(5, "{0} coins"));
    }

    [Fact]
    public void AColour_goesToHexAndBack_withoutItsAlpha()
    {
        // Alpha 0.2 is dropped, and green 0.5 is expected as 7F (127).
        Assert.Equal("FF7F00", BRAVOLIA_Utils.ToRGBHex(new Color(1f, 0.5f, 0f, 0.2f)));
        var colours = BRAVOLIA_Utils.GetColorsFromHex(new[] { "FF7F00", "0A0B0C" });
        Assert.Equal((Color)new Color32(255, 127, 0, 255), colours[0]);
        Assert.Equal(new[] { "FF7F00", "0A0B0C" }, BRAVOLIA_Utils.GetHexFromColors(colours));
    }

    [Fact]
    public void Get_clampsAndHonoursMax_wrapsWithoutClamp_andGivesTheDefaultForAnEmptyArray()
    {
        var arr = new[] { 10, 20, 30, 40 };
        // Out-of-range indexes clamp: -3 gives the first item and 9 the last.
        Assert.Equal((10, 40), (BRAVOLIA_Utils.Get(arr, -3), BRAVOLIA_Utils.Get(arr, 9)));
        // max caps the index, so 3 becomes 1 and gives 20.
        Assert.Equal(20, BRAVOLIA_Utils.Get(arr, 3, max: 1));
        // Without clamping, indexes wrap: -1 gives 40 and 5 gives index 1, which is 20.
        Assert.Equal((40, 20), (BRAVOLIA_Utils.Get(arr, -1, clamp: false), BRAVOLIA_Utils.Get(arr, 5, clamp: false)));
        Assert.Equal(0, BRAVOLIA_Utils.Get(new int[0], 0));
    }

    [Fact]
    public void TSV_skipsTheHeaderShortLinesEmptyAndRepeatedKeys_andTrySetParsesOrKeepsTheTarget()
    {
        // The header, the tab-less "short" line, the empty key and the second "gold" line are all
        // left out.
        var dict = BRAVOLIA_Utils.TSV_2_Dictionary("key\tvalue\ngold\t1,000\nshort\n\tnokey\ngold\t5\nname\tBob\nbad\tx1\nrate\t1.5\n");
        Assert.Equal(new Dictionary<string, string> { { "gold", "1,000" }, { "name", "Bob" }, { "bad", "x1" }, { "rate", "1.5" } }, dict);

        int gold = 0, bad = 7, missing = 3;
        Assert.Equal(1000, dict.TrySet("gold", ref gold));
        Assert.Equal(1000, gold);
        // Unparsable or missing values leave the target as it was.
        dict.TrySet("bad", ref bad);
        dict.TrySet("missing", ref missing);
        Assert.Equal((7, 3), (bad, missing));

        // In de-DE a comma is the decimal mark, so expecting 1.5 here means "1.5" must parse
        // without regard to the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        float rate = 0;
        Assert.Equal(1.5f, dict.TrySet("rate", ref rate));
    }

    public class Save
    {
        public int level;
        public string name;
        public List<int> scores;
    }

    [Fact]
    public void WriteToFile_thenReadFromFile_givesTheFieldsBack_andNullForAMissingOrBrokenFile()
    {
        var save = new Save { level = 3, name = "Ann", scores = new List<int> { 5, 8 } };
        Assert.True(BRAVOLIA_Utils.WriteToFile(save, "save.json"));
        var read = BRAVOLIA_Utils.ReadFromFile<Save>("save.json");
        Assert.Equal((3, "Ann"), (read.level, read.name));
        Assert.Equal(save.scores, read.scores);

        Assert.Null(BRAVOLIA_Utils.ReadFromFile<Save>("none.json"));
        File.WriteAllText(BRAVOLIA_Utils.GetPersistentFilePath("broken.json"), "{ level: ");
        Assert.Null(BRAVOLIA_Utils.ReadFromFile<Save>("broken.json"));
    }
}
