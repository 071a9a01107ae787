/// <summary>
/// A screen whose texts follow the chosen language; LanguageManager.LoadLanguage calls
/// UpdateLanguage on every one, hidden ones included.
/// </summary>
public interface LanguageInterface
{
    void UpdateLanguage();
}
