/*
 * Holds the museum counting options and the set of excluded names parsed from comma-separated
 * config text. Both parsing and lookups ignore case, using ordinal comparison.
 */
using System;
using System.Collections.Generic;

namespace RentaVex.Core
{
    public sealed class CatalogRules
    {
        private readonly HashSet<string> _excluded;

        public CatalogRules(bool countVariants, bool includeModded, string excludedItems)
        {
            CountVariants = countVariants;
            IncludeModded = includeModded;
            // The parsed names go into a new case-insensitive set, so IsExcluded ignores case too.
            _excluded = new HashSet<string>(ParseNames(excludedItems), StringComparer.OrdinalIgnoreCase);
        }

        public bool CountVariants { get; }
        public bool IncludeModded { get; }
        public IReadOnlyCollection<string> ExcludedNames => _excluded;

        public bool IsExcluded(string name) => _excluded.Contains(name);

        // Lista separada por vírgula; nomes vazios são ignorados.
        public static IReadOnlyCollection<string> ParseNames(string csv)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Null or empty input gives an empty set.
            if (string.IsNullOrEmpty(csv)) return names;

            // Trimming plus the length check drop blank pieces. For example, " Foo, ,bar,FOO"
            // gives Foo and bar, because FOO is a case-only duplicate of Foo.
            foreach (string part in csv.Split(',', StringSplitOptions.None))
            {
                string name = part.Trim();
                if (name.Length > 0) names.Add(name);
            }
            return names;
        }
    }
}
