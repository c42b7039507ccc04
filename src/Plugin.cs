using System.IO;
using BepInEx;
using HarmonyLib;
using Seldenor.Brawler;
using Seldenor.Combat;
using Seldenor.Commands;
using Seldenor.Config;
using Seldenor.Content;
using Seldenor.Core;
using Seldenor.Data;
using Seldenor.Effects;
using Seldenor.Emotes;
using Seldenor.Kitchen;
using Seldenor.Martial;
using Seldenor.Progression;
using Seldenor.Safety;
using Seldenor.UI;
using Seldenor.Util;

namespace Seldenor
{
    /// <summary>
    /// The start class BepInEx loads: binds the settings and keys, loads the perk database, arms
    /// the effect driver, the panel, the emotes and the content builders, registers the console
    /// commands and applies every Harmony patch.
    /// </summary>
    [BepInPlugin("brasarex.seldenor", "Seldenor", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        private const string HarmonyId = "brasarex.seldenor";
        private Harmony _harmony;

        /// <summary>The mod's own folder under the BepInEx config folder.</summary>
        internal static string ConfigDirectory =>
            Directory.CreateDirectory(Path.Combine(Paths.ConfigPath, "Seldenor")).FullName;

        private void Awake()
        {
            Log.Init(Logger);
            ModConfig.Bind(Config);
            PerkPanelInput.Bind(Config);
            BrawlerInput.Bind(Config);
            OffhandPicker.Bind(Config);
            AbilityInput.Bind(Config);
            MartialInput.Bind(Config);
            CustomSkills.Register();
            PerkDatabase.Load(ConfigDirectory);
            DatabaseGuard.Arm();
            Effects.Handlers.Handlers.RegisterAll();
            BrawlerModifiers.DeclareImplemented();
            EffectAggregator.ReportCoverage();
            PerkEffectDriver.Init();
            PerkPanel.Init();
            Emotes.Emotes.Init(ConfigDirectory);
            DerivedSeal.Load(ConfigDirectory);

            // Builders run in registration order, and Crops must come before Pantry.
            Crops.Arm();
            Pantry.Arm();
            Arsenal.Arm();
            SmokeHook.Arm();
            PieCounter.Arm();
            Fryer.Arm();
            Pies.Arm();
            Stations.Arm();
            Bakery.Arm();

            PerkConsole.Register();
            _harmony = new Harmony(HarmonyId);
            _harmony.PatchAll();
        }

        private void OnDestroy()
        {
            PerkEffectDriver.Forget();
            PerkPanel.Shutdown();
            _harmony?.UnpatchAll(HarmonyId);
        }
    }
}
