/*
 * Declares the four config section names and every config key, each a ConfigKey that pairs one of
 * those sections with a key name. Sections and All expose them as lists in declaration order for
 * code that iterates over every section or key.
 */
using System.Collections.Generic;

namespace RentaVex.Core
{
    public static class ConfigKeys
    {
        public const string General = "0. General";
        public const string Museum = "1. Museum";
        public const string Board = "2. Board";
        public const string Files = "3. Files";

        /// <summary>
        /// Lists the four section constants in the same order they are declared.
        /// </summary>
        public static IReadOnlyList<string> Sections { get; } = new[] { General, Museum, Board, Files };

        public static readonly ConfigKey Language = new ConfigKey(General, "Language");
        public static readonly ConfigKey CountVariants = new ConfigKey(Museum, "Count variants");
        public static readonly ConfigKey IncludeModdedItems = new ConfigKey(Museum, "Include modded items");
        public static readonly ConfigKey ExcludedItems = new ConfigKey(Museum, "Excluded items");
        public static readonly ConfigKey ShowBoard = new ConfigKey(Board, "Show board");
        /// <summary>
        /// A member named BoardMode here would hide the BoardMode enum inside this class, so this
        /// one has a Key suffix.
        /// </summary>
        public static readonly ConfigKey BoardModeKey = new ConfigKey(Board, "Board mode");
        public static readonly ConfigKey ToggleKey = new ConfigKey(Board, "Toggle key");
        public static readonly ConfigKey PageKey = new ConfigKey(Board, "Page key");
        public static readonly ConfigKey BoardScale = new ConfigKey(Board, "Board scale (%)");
        public static readonly ConfigKey HeldItemHint = new ConfigKey(Board, "Held item hint");
        public static readonly ConfigKey CompletionBanner = new ConfigKey(Board, "Completion banner");
        public static readonly ConfigKey WriteObsFiles = new ConfigKey(Files, "Write OBS files");

        /// <summary>
        /// All holds all 12 keys declared above, grouped by section. A new key must also be added
        /// here, or code that iterates All will not see it.
        /// </summary>
        public static IReadOnlyList<ConfigKey> All { get; } = new[]
        {
            Language, CountVariants, IncludeModdedItems, ExcludedItems,
            ShowBoard, BoardModeKey, ToggleKey, PageKey, BoardScale, HeldItemHint, CompletionBanner,
            WriteObsFiles,
        };
    }
}
