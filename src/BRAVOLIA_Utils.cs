/*
 * Static helpers for number and money text, Unix time, hex colours, array indexing, tab-separated
 * key/value data with typed parsing, and JSON files in the persistent data folder.
 * TSV_2_Dictionary builds a string map that TrySet reads through Parse, so a missing or unparsable
 * entry leaves the caller's value as it was. WriteToFile and ReadFromFile form a pair: JSON text
 * goes to UTF-8 bytes and through InlineEncrypt or InlineDecrypt, and each side must mirror the
 * other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static class BRAVOLIA_Utils
{
    /// <summary>
    /// Read only by FormatMoney; while false, FormatMoney returns the plain formatted string.
    /// </summary>
    static bool REDUCE_MONEY_TEXT = false;
    /// <summary>
    /// Arguments: {0} is the formatted number, {1} a colour and {2} a suffix letter, wrapped in
    /// rich-text colour and size tags.
    /// </summary>
    const string MONEY_TEXT_TEMPLATE = "{0} <color={1}><size=30>{2}</size></color>";
    public const int SCREEN_WIDTH = 640, SCREEN_HEIGHT = 1136;
    public const long THOUSAND = 1000;
    public const long MILLION = THOUSAND * 1000;
    public const long BILLION = MILLION * 1000;
    public const long TRILLION = BILLION * 1000;
    public const long QUADRILLION = TRILLION * 1000;
    public const long PENTILLION = QUADRILLION * 1000;

    /// <summary>
    /// N0 gives group separators and no decimals in the current culture, for example 1234567
    /// becomes "1,234,567" under en-US. The result also goes through FormatMoney's suffix step.
    /// </summary>
    public static string FormatNumber(long value)
    {
        return FormatMoney(value,template:"{0:N0}");
    }
    
    #region epoch utils

    public static long CurrentEpoch
    {
        get
        {
            // Whole seconds since 1970-01-01 UTC; the fraction is truncated by the cast.
            return (long)(DateTime.UtcNow - (new DateTime(1970, 1, 1))).TotalSeconds;
        }
    }
    #endregion

    #region HEX - RGB

    /// <summary>
    /// Convert a Color (RGB) to a hex.  Wish there was an easier way.
    /// </summary>
    public static string ToRGBHex(Color c)
    {
        // Example: Color(1, 0.5, 0) gives bytes 255, 127 and 0, so "FF7F00". Alpha is not
        // included.
        return string.Format("{0:X2}{1:X2}{2:X2}", ToByte(c.r), ToByte(c.g), ToByte(c.b));
    }

    /// <summary>
    /// Uppercase digits only; any other character, lowercase included, is not found here.
    /// </summary>
    static Dictionary<char, byte> HexDict = new Dictionary<char, byte>() {
        {'0',0},
        {'1',1},
        {'2',2},
        {'3',3},
        {'4',4},
        {'5',5},
        {'6',6},
        {'7',7},
        {'8',8},
        {'9',9},
        {'A',10},
        {'B',11},
        {'C',12},
        {'D',13},
        {'E',14},
        {'F',15}
    };
    /// <summary>
    /// Convert two hex characters (0~F) starting at idx into a color byte (0~255)
    /// </summary>
    /// <returns>Hex byte: 0x00 ~ 0xFF, Return 0xFF on error</returns>
    static byte GetByte(string value, int idx)
    {
        if (string.IsNullOrEmpty(value))
            return 0xFF;
        // The string needs at least idx + 2 characters. A character missing from HexDict leaves
        // its nibble at 0.
        char c = value[idx];
        byte b = 0;
        HexDict.TryGetValue(c, out b);

        c = value[idx + 1];
        byte b1 = 0;
        HexDict.TryGetValue(c, out b1);
        // The first character is the high nibble. For example, '8' and 'C' give (8 << 4) | 12 =
        // 0x8C = 140.
        return (byte)((b << 4) | b1);
    }

    /// <summary>
    /// Convert a hex to color
    /// </summary>
    public static Color FromRGBHex(string value)
    {
        // Expects six hex digits in RRGGBB order with no leading '#', matching what ToRGBHex
        // produces.
        byte r = GetByte(value, 0);
        byte g = GetByte(value, 2);
        byte b = GetByte(value, 4);

        // Alpha is always 255, so a round trip through hex loses transparency.
        return new Color32(r, g, b, 255);
    }

    // clamps the given value between 0 and 255. Returns as a byte.
    private static byte ToByte(float f)
    {
        f = Mathf.Clamp01(f);
        // The cast truncates: 0.5 * 255 = 127.5 becomes 127.
        return (byte)(f * 255);
    }

    public static string[] GetHexFromColors(Color[] colors)
    {
        string[] r = new string[colors.Length];
        for (int i = 0; i < colors.Length; i++)
        {
            r[i] = ToRGBHex(colors[i]);
        }
        return r;
    }

    public static Color[] GetColorsFromHex(string[] hex)
    {
        Color[] r = new Color[hex.Length];
        for (int i = 0; i < hex.Length; i++)
        {
            r[i] = FromRGBHex(hex[i]);
        }
        return r;
    }


    #endregion

    #region array
    /// <summary>
    /// In clamp mode the index is clamped to 0..Length-1, then capped at max when max &gt; 0: with
    /// length 5, index 7 and max 3 this gives 4, then 3. Otherwise it wraps: -2 gives 3 and 7 gives
    /// 2.
    /// </summary>
    public static T Get<T>(T[] arr, int index, int max = -1, bool clamp = true)
    {
        if (arr == null || arr.Length == 0)
        {
            Debug.LogWarning("Array should not be null or empty!");
            return default(T);
        }
        if (clamp)
        {
            if (index < 0)
                index = 0;
            if (index > arr.Length - 1)
                index = arr.Length - 1;
            if (max > 0 && index > max)
                index = max;
        }
        else
        {
            while (index < 0)
                index += arr.Length;
            index = index % arr.Length;
        }
        return arr[index];
    }
    #endregion



    #region string assets
    /// <summary>
    /// When the flag is set, the formatted text is followed by a coloured suffix chosen by the
    /// first threshold the value exceeds. For example, 5,000,000,000 exceeds BILLION but not
    /// TRILLION, so "M" is appended.
    /// </summary>
    public static string FormatMoney(long value, string template = "{0:C0}")
    {
        string s = string.Format(template, value);
        if (!REDUCE_MONEY_TEXT)
            return s;

        if (value > PENTILLION)
        {
            value /= QUADRILLION;
            return string.Format(MONEY_TEXT_TEMPLATE, s, "#5555FF", "Q");
        }
        if (value > QUADRILLION)
        {
            value /= TRILLION;
            return string.Format(MONEY_TEXT_TEMPLATE, s, "#5555FF", "T");
        }
        if (value > TRILLION)
        {
            value /= BILLION;
            return string.Format(MONEY_TEXT_TEMPLATE, s, "#5555FF", "B");
        }
        if (value > BILLION)
        {
            value /= MILLION;
            return string.Format(MONEY_TEXT_TEMPLATE, s, "#5555FF", "M");
        }
        if (value > MILLION)
        {
            value /= THOUSAND;
            return string.Format(MONEY_TEXT_TEMPLATE, s, "#5555FF", "K");
        }
        return s;
    }

    /// <summary>
    /// The existing target is passed to Parse as the default, so a missing key or a failed parse
    /// keeps the old value. Otherwise the parsed value is both stored in target and returned.
    /// </summary>
    public static T TrySet<T>(this Dictionary<string, string> dict, string key, ref T target)
    {
        if (dict == null)
            return target;
        if (string.IsNullOrEmpty(key))
            return target;

        string str;
        if (!dict.TryGetValue(key, out str))
            return target;

        target = Parse(str, target);

        return target;
    }

    /// <summary>
    /// The first line is a header and is skipped. Trim removes the '\r' of CRLF text. Only the
    /// first two cells of a row are used. On a duplicate key the first occurrence wins.
    /// </summary>
    public static Dictionary<string, string> TSV_2_Dictionary(string data)
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        if (string.IsNullOrEmpty(data))
            return dic;
        string[] lines = data.Split('\n');
        int lineCount = lines.Length;

        for (int i = 1; i < lineCount; i++)
        {
            string line = lines[i].Trim();
            if (string.IsNullOrEmpty(line))
                continue;
            string[] cells = line.Split('\t');
            if (cells.Length < 2)
            {
                Debug.LogWarning("Invalid line value - must contains data in 2 column:\n" + line);
                continue;
            }
            if (string.IsNullOrEmpty(cells[0]))
            {
                Debug.LogWarning("Invalid key found at line " + i);
                continue;
            }
            if (dic.ContainsKey(cells[0]))
            {
                Debug.LogWarning("Duplicated key found at line " + i + " : " + cells[0]);
                continue;
            }
            dic.Add(cells[0], cells[1]);
        }
        return dic;
    }

    public static T Parse<T>(this string value)
    {
        return Parse(value, default(T));
    }

    /// <summary>
    /// Types other than string and the listed numeric ones fall through and return defaultValue
    /// without a warning.
    /// </summary>
    public static T Parse<T>(this string value, T defaultValue)
    {
        Type t = typeof(T);

        if (string.IsNullOrEmpty(value))
        {
            Debug.LogWarning("Parse fail! - value should not be null or empty! - type: " + t);
            return defaultValue;
        }

        if (t == typeof(string))
            return (T)(object)value;

        // Commas are stripped before numeric parsing, so "1,000" reads as 1000; decimals take a
        // period on every device, whatever its culture.
        value = value.Replace(",", System.String.Empty);

        if (t == typeof(int))
        {
            int v;
            // The integer types parse with the current culture, unlike float, double and decimal
            // below.
            if (int.TryParse(value, out v))
                return (T)(object)v;
            Debug.LogWarning("Parse fail! - invalid value " + value + " of type " + t);
            return defaultValue;
        }

        if (t == typeof(uint))
        {
            uint v;
            if (uint.TryParse(value, out v))
                return (T)(object)v;
            Debug.LogWarning("Parse fail! - invalid value " + value + " of type " + t);
            return defaultValue;
        }

        if (t == typeof(long))
        {
            long v;
            if (long.TryParse(value, out v))
                return (T)(object)v;
            Debug.LogWarning("Parse fail! - invalid value " + value + " of type " + t);
            return defaultValue;
        }

        if (t == typeof(ulong))
        {
            ulong v;
            if (ulong.TryParse(value, out v))
                return (T)(object)v;
            Debug.LogWarning("Parse fail! - invalid value " + value + " of type " + t);
            return defaultValue;
        }

        if (t == typeof(float))
        {
            float v;
            if (float.TryParse(value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out v))
                return (T)(object)v;
            Debug.LogWarning("Parse fail! - invalid value " + value + " of type " + t);
            return defaultValue;
        }

        if (t == typeof(double))
        {
            double v;
            if (double.TryParse(value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out v))
                return (T)(object)v;
            Debug.LogWarning("Parse fail! - invalid value " + value + " of type " + t);
            return defaultValue;
        }

        if (t == typeof(decimal))
        {
            decimal v;
            if (decimal.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out v))
                return (T)(object)v;
            Debug.LogWarning("Parse fail! - invalid value " + value + " of type " + t);
            return defaultValue;
        }
        return defaultValue;
    }
    #endregion

    #region file assets

    public static string GetPersistentFilePath(string fileName, bool createFolder = true)
    {
        string dir = Application.persistentDataPath;
        if (createFolder)
        {
            if (!System.IO.Directory.Exists(dir))
                System.IO.Directory.CreateDirectory(dir);
        }
        // The folder is joined with '/'.
        return string.Format("{0}/{1}", dir, fileName);
    }

    #region Utility methods

    public static byte[] InlineEncrypt(byte[] source)
    {
        // Returns the same array unchanged, so files hold plain UTF-8 JSON. InlineDecrypt must
        // stay its inverse for ReadFromFile to work.
        return source;
    }

    public static byte[] InlineDecrypt(byte[] data)
    {
        return data;
    }

    /// <summary>
    /// Serialises with JsonUtility, so only fields JsonUtility supports are written. Returns false
    /// and logs when the write throws.
    /// </summary>
    public static bool WriteToFile<T>(T data, string fileName) where T : class, new()
    {
        string filePath = GetPersistentFilePath(fileName, true);
        string str = JsonUtility.ToJson(data);
        byte[] rawData = Encoding.UTF8.GetBytes(str);
        try
        {
            File.WriteAllBytes(filePath, InlineEncrypt(rawData));
        }
        catch (Exception ex)
        {
            Debug.LogWarning("File existed but can not read: " + filePath + "\n" + ex);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns null in each failure case: no file, a read error, a decode error, or a JSON parse
    /// error. The caller gets no exception either way.
    /// </summary>
    public static T ReadFromFile<T>(string fileName) where T : class, new()
    {
        string filePath = GetPersistentFilePath(fileName, true);

        if (!File.Exists(filePath))
            return null;

        byte[] rawData = null;
        string data = null;

        //unable to read
        try
        {
            rawData = File.ReadAllBytes(filePath);
        }
        catch (Exception ex)
        {
            Debug.LogWarning("File existed but can not read: " + filePath + "\n" + ex);
            return null;
        }

        //invalid file content
        try
        {
            data = Encoding.UTF8.GetString(InlineDecrypt(rawData));
        }
        catch (Exception ex)
        {
            Debug.LogWarning("File content error - invalid UTF8-Encoding: " + filePath + "\n" + ex);
            return null;
        }

         //parse error
        try
        {
            return JsonUtility.FromJson<T>(data);
        }
        catch (Exception ex)
        {
            Debug.LogWarning("JSON Parse error: " + filePath + "\n" + ex);
        }

        return null;
    }
    #endregion

    #endregion
}
