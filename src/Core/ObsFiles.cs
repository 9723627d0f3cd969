/*
 * Produces the text for three output files: a collected/total count, the missing list and the full
 * list, with the lines supplied by BoardText.
 */
namespace RentaVex.Core;

public sealed class ObsFileSet
{
    public ObsFileSet(string count, string missing, string all)
    {
        Count = count;
        Missing = missing;
        All = all;
    }

    public string Count { get; }
    public string Missing { get; }
    public string All { get; }
}

public static class ObsFiles
{
    public const string CountFile = "museum-count.txt";
    public const string MissingFile = "museum-missing.txt";
    public const string AllFile = "museum-all.txt";

    public static ObsFileSet Build(MuseumCatalog catalog, MuseumState state, Language lang)
    {
        var missing = BoardText.MissingLines(catalog, state);
        return new ObsFileSet(
            count: $"{state.CollectedCount}/{state.Total}",
            missing: missing.Count == 0 ? Texts.NothingMissing(lang) : string.Join("\n", missing),
            all: string.Join("\n", BoardText.AllLines(catalog, state)));
    }
}
