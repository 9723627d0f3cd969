/*
 * Matches a runtime mesh or material name to the index of a stored variant name after stripping
 * instance suffixes from both names.
 */
using System;
using System.Collections.Generic;

namespace RentaVex.Core;

public static class VariantMatcher
{
    /// <summary>
    /// Finds which saved variant a spawned mesh/material belongs to, by name.
    /// </summary>
    public static int IndexByName(IReadOnlyList<string> variantNames, string currentName)
    {
        // A null current name never matches, null stored names are skipped, and when cleaned names
        // repeat the first match wins.
        if (currentName is null) return -1;
        var wanted = CleanName(currentName);
        for (var i = 0; i < variantNames.Count; i++)
        {
            var name = variantNames[i];
            if (name is null) continue;
            if (string.Equals(CleanName(name), wanted, StringComparison.Ordinal))
                return i;
        }
        return -1;
    }

    public static string CleanName(string name)
    {
        var s = name;
        while (true)
        {
            // Suffixes are removed repeatedly, so "Rock (Instance) Instance" becomes "Rock"; the
            // comparison after cleaning is case-sensitive.
            if (s.EndsWith(" (Instance)", StringComparison.Ordinal))
            {
                s = s[..^11];
                continue;
            }
            if (s.EndsWith(" Instance", StringComparison.Ordinal))
            {
                s = s[..^9];
                continue;
            }
            return s;
        }
    }
}
