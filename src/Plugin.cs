/*
 * Sets up the plugin when BepInEx loads it. Awake stores the instance and logger in statics and
 * binds every option through PluginConfig. It then applies the assembly's Harmony patches one
 * class at a time. PluginConfig settles the language first, because every later option description
 * is written in it. It saves the config file once, when binding is done.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using RentaVex.Core;
using RentaVex.Features;
using HarmonyX = HarmonyLib.Harmony;
using InputSystemKey = UnityEngine.InputSystem.Key;
using UnityApp = UnityEngine.Application;

namespace RentaVex
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "Quadenex.MuseumTracker";
        public const string PluginName = "RentaVex";
        public const string PluginVersion = "1.0.0";

        public static Plugin Instance { get; private set; }
        public static ManualLogSource Log { get; private set; }
        public static PluginConfig Cfg { get; private set; }

        private void Awake()
        {
            Instance = this;
            // Log must be set before the config is built, because SaveSafely reports a failed save
            // through Plugin.Log.
            Log = Logger;
            // Only the bool is passed on, so every system language other than Portuguese is
            // treated the same.
            Cfg = new PluginConfig(Config, UnityApp.systemLanguage == UnityEngine.SystemLanguage.Portuguese);
            // Logs the resolved language next to the option and the system language, so the result
            // of Auto can be checked.
            Log.LogInfo($"Idioma dos textos do mod: {Cfg.Lang} (opção {Cfg.LanguageOption.Value}, Windows em {UnityApp.systemLanguage})");

            var harmony = new HarmonyX(PluginGuid);
            PatchEachClass(harmony);

            Log.LogInfo($"{PluginName} {PluginVersion} carregado");
        }

        // Applying each class on its own, instead of PatchAll, means one class that cannot be
        // patched leaves the others running; the failure is logged.
        private static void PatchEachClass(HarmonyX harmony)
        {
            // Assembly types include nested ones, so each patch class nested inside MuseumTracker
            // is processed apart from its outer class.
            foreach (var type in HarmonyLib.AccessTools.GetTypesFromAssembly(typeof(Plugin).Assembly))
            {
                try
                {
                    harmony.CreateClassProcessor(type).Patch();
                }
                catch (System.Exception e)
                {
                    Log.LogError($"Falha ao aplicar os patches de {type.Name}: {e}");
                }
            }
        }
    }

    public class PluginConfig
    {
        public ConfigEntry<LanguageSetting> LanguageOption { get; private set; }
        public Language Lang { get; private set; }
        public ConfigEntry<bool> CountVariants { get; private set; }
        public ConfigEntry<bool> IncludeModdedItems { get; private set; }
        public ConfigEntry<string> ExcludedItems { get; private set; }
        public ConfigEntry<bool> ShowBoard { get; private set; }
        public ConfigEntry<BoardMode> BoardModeOption { get; private set; }
        public ConfigEntry<InputSystemKey> ToggleKey { get; private set; }
        public ConfigEntry<InputSystemKey> PageKey { get; private set; }
        public ConfigEntry<int> BoardScalePercent { get; private set; }
        public ConfigEntry<bool> HeldItemHint { get; private set; }
        public ConfigEntry<bool> CompletionBanner { get; private set; }
        public ConfigEntry<bool> WriteObsFiles { get; private set; }

        public PluginConfig(ConfigFile config, bool systemIsPortuguese)
        {
            // Saving on each Bind is switched off so the file is written once, by SaveSafely. The
            // finally block restores the caller's setting even if binding throws.
            bool previous = config.SaveOnConfigSet;
            config.SaveOnConfigSet = false;
            try
            {
                BindAll(config, systemIsPortuguese);
                // Saving after binding writes any options that were not in the file yet, with
                // their defaults and descriptions.
                SaveSafely(config);
            }
            finally
            {
                config.SaveOnConfigSet = previous;
            }
        }

        private void BindAll(ConfigFile config, bool systemIsPortuguese)
        {
            // This option is bound before the language is known, so its description carries both
            // languages.
            LanguageOption = Add(config, ConfigKeys.Language, LanguageSetting.Auto,
                "Language of the mod's texts in the game and of these descriptions. Auto follows the " +
                "computer's language: Portuguese for Portuguese, English for everything else. Takes " +
                "effect the next time the game starts. / Idioma dos textos do mod no jogo e destas " +
                "descrições. Auto segue o idioma do computador. Vale ao abrir o jogo de novo.");

            // T reads Lang, so this must run before any description below is built. A changed
            // choice applies only at the next start, because Awake runs this once.
            Lang = LanguageChoice.Resolve(LanguageOption.Value, systemIsPortuguese);

            // A default only fills an option missing from the file; a value already in the file is
            // kept.
            CountVariants = Add(config, ConfigKeys.CountVariants, true,
                T("Cada variação de aparência (modelo ou textura) de uma sucata conta como uma " +
                  "entrada do museu, como manda a regra do Museum%. Desligada, cada sucata conta " +
                  "uma vez só.",
                  "Each look variant (model or texture) of a scrap item counts as its own museum " +
                  "entry, as the Museum% rule says. Off, each scrap item counts once."));

            IncludeModdedItems = Add(config, ConfigKeys.IncludeModdedItems, false,
                T("Inclui no quadro a sucata criada por outros mods. Algumas podem ser " +
                  "impossíveis de achar; use a lista de exclusão.",
                  "Includes scrap added by other mods on the board. Some may be impossible to " +
                  "find; use the exclusion list."));

            // Empty by default, so nothing is excluded. The string goes unparsed into
            // CatalogRules.
            ExcludedItems = Add(config, ConfigKeys.ExcludedItems, "",
                T("Nomes de itens que não contam, separados por vírgula e comparados sem " +
                  "diferenciar maiúsculas de minúsculas. Exemplo: Item um, Item dois.",
                  "Names of items that do not count, separated by commas and compared ignoring " +
                  "case. Example: Item one, Item two."));

            ShowBoard = Add(config, ConfigKeys.ShowBoard, true,
                T("Mostra o quadro ao entrar na partida. Você sempre pode mostrar ou esconder com " +
                  "a tecla do quadro.",
                  "Shows the board when you enter the game. You can always show or hide it with " +
                  "the toggle key."));

            BoardModeOption = Add(config, ConfigKeys.BoardModeKey, BoardMode.Missing,
                T("O que o quadro lista: Missing mostra só o que falta no museu, All mostra tudo.",
                  "What the board lists: Missing shows only what is still missing from the museum, " +
                  "All shows everything."));

            // None is accepted here, and BoardKeys.WasPressed then always returns false for it,
            // which is how a key is turned off.
            ToggleKey = Add(config, ConfigKeys.ToggleKey, InputSystemKey.M,
                T("Tecla que mostra e esconde o quadro. None desliga a tecla.",
                  "Key that shows and hides the board. None turns the key off."));

            PageKey = Add(config, ConfigKeys.PageKey, InputSystemKey.N,
                T("Tecla que passa a página do quadro. None desliga a tecla.",
                  "Key that turns the board page. None turns the key off."));

            // The AcceptableValueRange makes BepInEx clamp values outside 50..200, so 300 read
            // from the file becomes 200.
            BoardScalePercent = Add(config, ConfigKeys.BoardScale, 100,
                T("Tamanho do quadro, em porcentagem (50 a 200).",
                  "Size of the board, in percent (50 to 200)."),
                new AcceptableValueRange<int>(50, 200));

            HeldItemHint = Add(config, ConfigKeys.HeldItemHint, true,
                T("Avisa quando a sucata na sua mão é nova para o museu.",
                  "Tells you when the scrap in your hand is new to the museum."));

            CompletionBanner = Add(config, ConfigKeys.CompletionBanner, true,
                T("Mostra \"museu completo\" no meio da tela quando todas as aparências estão na nave.",
                  "Shows \"museum complete\" in the middle of the screen when every look is in the ship."));

            WriteObsFiles = Add(config, ConfigKeys.WriteObsFiles, true,
                T("Grava arquivos de texto com o progresso do museu, para o OBS mostrar na transmissão.",
                  "Writes text files with the museum progress, for OBS to show on stream."));
        }

        private string T(string portuguese, string english)
        {
            // Any language other than English gets the Portuguese text.
            return Lang == Language.English ? english : portuguese;
        }

        private static ConfigEntry<TValue> Add<TValue>(
            ConfigFile config,
            ConfigKey key,
            TValue defaultValue,
            string description,
            AcceptableValueBase acceptable = null)
        {
            // Section and key come from ConfigKeys, so changing them there moves where the file
            // stores the option. A null acceptable places no limit on the value.
            return config.Bind(
                new ConfigDefinition(key.Section, key.Key),
                defaultValue,
                new ConfigDescription(description, acceptable));
        }

        private static void SaveSafely(ConfigFile config)
        {
            try
            {
                // A failed save is logged and swallowed, so the bound values still apply for this
                // session.
                config.Save();
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError($"Falha ao gravar o arquivo de config (as opções valem nesta partida): {e}");
            }
        }
    }
}
