using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The text of the current language, read from Resources/Strings/[culture] with one "ID=text" a
/// line. An id that the table lacks is shown as the id itself.
/// </summary>
public static class StringTable
{
    static string[] cultureCodes = { "en", "cy" };
    static string[] cultureNames = { "English", "Cymraeg" };

    static List<LocTriplet> table = new List<LocTriplet>();

    /// <summary>
    /// An unknown culture falls back to English, and the code is written back.
    /// </summary>
    public static void LoadCulture(ref string culture)
    {
        TextAsset asset = Resources.Load<TextAsset>("Strings/" + culture);
        if (asset == null)
        {
            culture = cultureCodes[0];
            asset = Resources.Load<TextAsset>("Strings/" + culture);
        }

        table = new List<LocTriplet>();
        foreach (string line in asset.text.Split('\n'))
        {
            int split = line.IndexOf('=');
            if (split > 0)
            {
                table.Add(new LocTriplet(line.Substring(0, split), line.Substring(split + 1).TrimEnd('\r')));
            }
        }
    }

    static LocTriplet Find(string id)
    {
        int hash = Animator.StringToHash(id);
        foreach (LocTriplet entry in table)
        {
            if (entry.Matches(hash) && entry.Matches(id))
            {
                return entry;
            }
        }
        return null;
    }

    public static string Get(string id)
    {
        LocTriplet entry = Find(id);
        return entry != null ? entry.GetString() : id;
    }

    public static bool Exists(string id)
    {
        return Find(id) != null;
    }

    public static string GetCultureName(int i)
    {
        return cultureNames[i];
    }

    public static string GetCultureCode(int i)
    {
        return cultureCodes[i];
    }
}
