using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LanguageManager : SingletonWithMono<LanguageManager>
{
    public enum Language
    {
        ChineseTraditional = 0,
        English = 1,
        Japanese = 2,
    }

    public Font[] fonts;

    public Dictionary<string, string> dictionary = new Dictionary<string, string>();

    public Font font;

    public TMP_FontAsset fontAsset;

    public Language currentLanguage;

    private void OnEnable()
    {
        if (font == null)
        {
            font = Resources.Load<Font>("Fonts/LexendExa-VariableFont_wght");
        }
        if (fontAsset == null)
        {
            fontAsset = Resources.Load<TMP_FontAsset>("Fonts/LexendExa-VariableFont_wght SDF");
        }
    }

    public string GetText(string key)
    {
        if (dictionary.ContainsKey(key))
        {
            return dictionary[key];
        }
        return string.Empty;
    }

    public void LoadLanguage()
    {
        dictionary.Clear();

        // The stored value is cast to the enum without a range check; the default is English.
        // The enum name picks the resource file, e.g. English loads LanguageDatas/English.
        currentLanguage = (Language)PlayerPrefs.GetInt("SubtitleLanguage", (int)Language.English);

        TextAsset textAsset = Resources.Load<TextAsset>("LanguageDatas/" + currentLanguage.ToString());

        if (textAsset == null)
        {
            Debug.Log("沒有這個語言的翻譯文件");
            return;
        }

        string[] languagesTranslationStrings = textAsset.text.Split('\n');

        for (int i = 0; i < languagesTranslationStrings.Length; i++)
        {
            if (!string.IsNullOrWhiteSpace(languagesTranslationStrings[i]))
            {
                // The text before the first colon is the key and all after it is the translation,
                // colons included. A line with no colon throws an exception, and a repeated key
                // throws from Add.
                string[] languagesTranslation = languagesTranslationStrings[i].Split(new[] { ':' }, 2);

                // A literal backslash-n in the file becomes a real line break, and Trim also
                // removes a trailing carriage return left by CRLF files.
                dictionary.Add(languagesTranslation[0], languagesTranslation[1].Replace("\\n", "\n").Trim());
            }
        }

        // Inactive objects are included so that hidden panels show the new language when they
        // open.
        var languageInterfaces = Object.FindObjectsOfType<MonoBehaviour>(true).OfType<LanguageInterface>().ToList();
        foreach (var item in languageInterfaces)
        {
            item.UpdateLanguage();
        }
    }
    public void SetFont()
    {
        // FindObjectsOfTypeAll also returns inactive objects and assets, so prefab texts get the
        // font as well.
        Text[] texts = Resources.FindObjectsOfTypeAll<Text>();
        foreach (Text t in texts)
        {
            t.font = font;
        }
        TMP_Text[] tmpTexts = Resources.FindObjectsOfTypeAll<TMP_Text>();
        foreach (TMP_Text t in tmpTexts)
        {
            t.font = fontAsset;
        }
    }
}
