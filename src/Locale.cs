using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Texts by id in the current language, English until SetLang.
/// </summary>
public static class Locale
{
    private static Dictionary<string, LocaleData> _dic = new Dictionary<string, LocaleData>();

    private static LocaleData.Lang _lang = LocaleData.Lang.en;

    public static void Init(Dictionary<string, LocaleData> dic)
    {
        _dic = dic;
    }

    public static void SetLang(string lang, bool save)
    {
        // Only the names "ko", "en" and "ja" are taken.
        if (Array.IndexOf(Enum.GetNames(typeof(LocaleData.Lang)), lang) < 0)
            return;

        _lang = (LocaleData.Lang)Enum.Parse(typeof(LocaleData.Lang), lang);
        if (save)
        {
            PlayerPrefs.SetString(PrefsKeys.Lang, lang);
            PlayerPrefs.Save();
        }
    }

    public static string Get(string id, params object[] args)
    {
        LocaleData data;
        if (!_dic.TryGetValue(id, out data))
            return id;

        var text = data.Get(_lang);
        return args.Length > 0 ? string.Format(text, args) : text;
    }
}
