/*
 * Turns the user's language setting into a concrete Language, with Auto deferring to whether the
 * system language is Portuguese.
 */
namespace RentaVex.Core;

public enum LanguageSetting { Auto, English, Portugues }

public static class LanguageChoice
{
    public static Language Resolve(LanguageSetting setting, bool systemIsPortuguese)
    {
        return setting switch
        {
            LanguageSetting.English => Language.English,
            LanguageSetting.Portugues => Language.Portuguese,
            _ => systemIsPortuguese ? Language.Portuguese : Language.English,
        };
    }
}
