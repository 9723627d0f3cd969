/*
 * User-facing strings; each one picks Portuguese text for Language.Portuguese and English for
 * anything else.
 */
namespace RentaVex.Core;

public static class Texts
{
    /// <summary>
    /// Produces, for example, "Museum 12/40" in English or "Museu 12/40" in Portuguese.
    /// </summary>
    public static string Header(Language lang, int collected, int total) =>
        $"{(lang == Language.Portuguese ? "Museu" : "Museum")} {collected}/{total}";

    public static string Page(Language lang, int pageNumber, int pageCount) =>
        $"{(lang == Language.Portuguese ? "Página" : "Page")} {pageNumber}/{pageCount}";

    public static string HeldHint(Language lang, string label) => lang == Language.Portuguese
        ? $"Na sua mão: {label} (nova!)"
        : $"In your hands: {label} (new!)";

    public static string NothingMissing(Language lang) => lang == Language.Portuguese
        ? "Não falta nada!" : "Nothing missing!";

    public static string BannerTitle(Language lang) => lang == Language.Portuguese
        ? "MUSEU COMPLETO" : "MUSEUM COMPLETE";
}
