/*
 * Identifies a config entry by value: two keys are equal when both section and key match ordinally
 * and case-sensitively. The hash combines both strings, so keys can index dictionaries and sets.
 */
using System;

namespace RentaVex.Core
{
    public sealed class ConfigKey : IEquatable<ConfigKey>
    {
        public ConfigKey(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigKey other)
            => other != null
                && string.Equals(Section, other.Section, StringComparison.Ordinal)
                && string.Equals(Key, other.Key, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as ConfigKey);

        /// <summary>
        /// Combines the two ordinal hashes so that equal keys always give equal hashes.
        /// </summary>
        public override int GetHashCode()
            => StringComparer.Ordinal.GetHashCode(Section) * 31 + StringComparer.Ordinal.GetHashCode(Key);

        /// <summary>
        /// Gives the section-then-key form, for example "[2. Board] Page key".
        /// </summary>
        public override string ToString() => "[" + Section + "] " + Key;
    }
}
