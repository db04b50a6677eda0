/*
 * Acts as the BepInEx entry point: Awake checks whether ConditionalConfigSync is installed, binds
 * every setting and applies the Harmony patches. Most settings go through BindShared, which also
 * registers them with ConfigSyncCompat when the sync plugin is present, so its ConfigSync must
 * exist before the first bind. Other classes read the static entries, such as CreatureTier parsing
 * StaggerSkill and CreatureBiomes, and Shields reading the penalties and the parry bonus toggle.
 * SettingChanged handlers clear CreatureTier's caches or rerun Shields.Apply and
 * ParryAdrenaline.Apply, so edits take effect in a running game.
 */
using System;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ParryRework
{
    /// <summary>
    /// Both dependencies are soft: the plugin loads without them, but when they are present BepInEx
    /// loads them first, so the PluginInfos lookups can find them.
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency(ConfigSyncGuid, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency(TreasureMapsGuid, BepInDependency.DependencyFlags.SoftDependency)]
    public class ParryReworkPlugin : BaseUnityPlugin
    {
        // The armor multipliers' default, shared by shields and weapons.
        private const float DefaultArmorMultiplier = 1f;
        // The armor multiplier's clamp bounds.
        private const float MinArmorMultiplier = 0f;
        /// <summary>
        /// Bounds both ArmorMultiplier settings, shield and weapon, through their
        /// AcceptableValueRange.
        /// </summary>
        private const float MaxArmorMultiplier = 5f;
        // The shield movement penalties' defaults.
        private const float DefaultBucklerMovementPenalty = 3f;
        /// <summary>
        /// Penalties are percentages; Shields.Apply turns them into a negative fraction, so the
        /// round shield's 5 becomes a movement modifier of -0.05.
        /// </summary>
        private const float DefaultRoundShieldMovementPenalty = 5f;
        private const float DefaultTowerShieldMovementPenalty = 8f;
        // The movement penalties' clamp bounds.
        private const float MinMovementPenalty = 0f;
        /// <summary>
        /// At the 50 percent cap a shield's movement modifier is -0.5.
        /// </summary>
        private const float MaxMovementPenalty = 50f;
        // The parry window's default.
        private const float DefaultParryWindow = 0.15f;
        // The parry window's clamp bounds.
        private const float MinParryWindow = 0.05f;
        private const float MaxParryWindow = 0.5f;
        // The block stamina multipliers' defaults.
        private const float DefaultTowerBlockCost = 0.6f;
        /// <summary>
        /// The multipliers scale normal block stamina: 1.3 makes a buckler block cost 30% more, 0.6
        /// makes a tower shield block cost 40% less, and round shields stay at 1.
        /// </summary>
        private const float DefaultBucklerBlockCost = 1.3f;
        private const float DefaultRoundBlockCost = 1f;
        // The block stamina multipliers' clamp bounds.
        private const float MinBlockCost = 0f;
        /// <summary>
        /// At 0 a block costs no stamina; at 2 it costs double.
        /// </summary>
        private const float MaxBlockCost = 2f;
        // The tower shield stamina-per-damage default.
        private const float DefaultStaminaPerDamage = 1f;
        // The tower shield stamina per damage's clamp bounds.
        private const float MinStaminaPerDamage = 0.1f;
        /// <summary>
        /// Per the entry's description, at the default of 1 a tower shield overflow of 20 damage
        /// costs 20 stamina; at 5 it would cost 100.
        /// </summary>
        private const float MaxStaminaPerDamage = 5f;
        // The config sections.
        private const string GeneralSection = "General";
        private const string ParrySection = "Parry";
        private const string ShieldSection = "Shields";
        private const string WeaponSection = "Weapons";
        /// <summary>
        /// Only LogStagger lives in this section, and it is bound locally rather than shared.
        /// </summary>
        private const string DebugSection = "Debug";
        /// <summary>
        /// The GUID also names the Harmony instance and the ConfigSync instance.
        /// </summary>
        public const string Guid = "com.drabevex.parryrework";
        public const string Name = "Parry Rework";
        /// <summary>
        /// Passed to ConfigSync as both the current and the minimum required version.
        /// </summary>
        public const string Version = "1.0.5";

        // ConditionalConfigSync's GUID, checked to decide whether settings are synced.
        internal const string ConfigSyncGuid = "_shudnal.ConditionalConfigSync";
        // TreasureMaps' GUID, checked to report whether it is installed.
        internal const string TreasureMapsGuid = "com.drabevex.treasuremaps";

        /// <summary>
        /// Set at the start of Awake; null until then.
        /// </summary>
        internal static ManualLogSource Log;
        // Whether ConditionalConfigSync is installed, read once at startup.
        internal static bool ConfigSyncAvailable;
        // Cached result of the TreasureMaps lookup.
        private static bool? treasureMaps;
        // True when TreasureMaps is installed.
        internal static bool TreasureMapsAvailable
        {
            get
            {
                // The lookup runs on the first read rather than in Awake, and the answer is kept
                // for the rest of the session.
                if (!treasureMaps.HasValue)
                {
                    treasureMaps = Chainloader.PluginInfos.ContainsKey(TreasureMapsGuid);
                }

                return treasureMaps.Value;
            }
        }
        // The lock toggle ConditionalConfigSync uses; when on, only server
        // admins can change the shared settings.
        private static ConfigEntry<bool> ConfigLockedEntry;

        internal static ConfigEntry<float> ParryWindow;
        internal static ConfigEntry<bool> ParryNegatesDamage;
        internal static ConfigEntry<bool> AnyBlockerCanParry;
        internal static ConfigEntry<bool> FistsCanParry;
        internal static ConfigEntry<bool> LogStagger;
        /// <summary>
        /// Parsed lazily by CreatureTier into a biome-to-level map; pairs that are malformed, name
        /// an unknown biome or hold a non-integer level are skipped.
        /// </summary>
        internal static ConfigEntry<string> StaggerSkill;
        /// <summary>
        /// Parsed by CreatureTier into prefab-to-biome overrides, matched case-insensitively; these
        /// win over the spawn lists and over the biome the creature stands in.
        /// </summary>
        internal static ConfigEntry<string> CreatureBiomes;
        internal static ConfigEntry<bool> AdrenalineFromAnyParry;

        // ---- Shields ----
        internal static ConfigEntry<bool> ShieldArmorWhileBlocking;
        /// <summary>
        /// Scales the shield's block armor within 0 to 5; per its description, at 0.5 a shield with
        /// 10 block armor adds 5.
        /// </summary>
        internal static ConfigEntry<float> ShieldArmorMultiplier;
        // ---- Weapons ----
        internal static ConfigEntry<bool> WeaponArmorWhileBlocking;
        internal static ConfigEntry<float> WeaponArmorMultiplier;
        /// <summary>
        /// Bound in the Shields section although declared among the weapon entries.
        /// </summary>
        internal static ConfigEntry<bool> RemoveShieldParryBonus;
        internal static ConfigEntry<float> BucklerPenalty;
        internal static ConfigEntry<float> RoundPenalty;
        internal static ConfigEntry<float> TowerPenalty;
        // How much of the normal block stamina drain each shield type uses.
        internal static ConfigEntry<float> TowerBlockCost;
        internal static ConfigEntry<float> BucklerBlockCost;
        internal static ConfigEntry<float> RoundBlockCost;
        internal static ConfigEntry<bool> OverflowToStamina;
        internal static ConfigEntry<float> StaminaPerDamage;

        /// <summary>
        /// Runs once when BepInEx loads the plugin; ConfigSync setup, binding, handler wiring and
        /// patching must stay in this order.
        /// </summary>
        private void Awake()
        {
            Log = Logger;
            // Read once here; the soft dependency ensures the sync plugin, if installed, is
            // already loaded.
            ConfigSyncAvailable = Chainloader.PluginInfos.ContainsKey(ConfigSyncGuid);

            // Set up ConditionalConfigSync before any entry is bound to it.
            if (ConfigSyncAvailable)
                ConfigSyncCompat.Initialize(Guid, Name, Version);

            // Local entry that ConditionalConfigSync uses as its lock toggle.
            ConfigLockedEntry = Config.Bind(GeneralSection, "Lock Configuration", true,
                "If on, the configuration is locked and can be changed by server admins only."
                + " Requires ConditionalConfigSync.");
            // The lock toggle itself is registered as the locking entry instead of as a synced
            // setting.
            if (ConfigSyncAvailable)
                ConfigSyncCompat.AddLockingConfigEntry(ConfigLockedEntry);

            // ---- Parry ----
            // The window in seconds after raising your block that a hit still counts
            // as a parry.
            ParryWindow = BindShared(ParrySection, "ParryWindow", DefaultParryWindow,
                new ConfigDescription(
                    "Seconds after raising your block that a hit counts as a parry."
                    + " Vanilla is 0.25.",
                    new AcceptableValueRange<float>(MinParryWindow, MaxParryWindow)));

            ParryNegatesDamage = BindShared(ParrySection, "ParryNegatesDamage", true,
                "A successful parry, with any weapon or shield, stops all of the hit's damage.");

            AnyBlockerCanParry = BindShared(ParrySection, "AnyBlockerCanParry", true,
                "Every weapon and shield can parry, including tower shields and"
                + " anything else with no parry bonus.");

            FistsCanParry = BindShared(ParrySection, "FistsCanParry", false,
                "Allows parrying while blocking with your bare fists, with no weapon"
                + " or shield in your hands.");

            // Bound with Config.Bind, not BindShared, so this debug log stays a local choice and
            // is never synced.
            LogStagger = Config.Bind(DebugSection, "LogStagger", false,
                "Log every parry's Block skill check: your skill, the skill the attacker"
                + " needs, and whether it was staggered.");

            // With this default, a parry against a Mountain creature staggers it only at Block
            // skill 40 or more; a biome left out of the string gets level 0 from CreatureTier, so
            // any skill meets it.
            StaggerSkill = BindShared(ParrySection, "StaggerBlockSkill",
                "Meadows=10,BlackForest=20,Swamp=30,Mountain=40,Plains=50,Mistlands=60,"
                + "AshLands=70,DeepNorth=80,Ocean=30",
                "Comma separated Biome=Level pairs. A parry only staggers the attacker"
                + " when your Block skill is at least the level for the attacker's biome.");

            // The empty default splits into a single empty pair, which has no '=' and is skipped,
            // so no creature is overridden.
            CreatureBiomes = BindShared(ParrySection, "CreatureBiomes", "",
                "Comma separated CreaturePrefab=Biome pairs that set which biome a"
                + " creature counts as. Creatures not listed use the biome they spawn"
                + " in naturally, or else the biome they are standing in.");

            AdrenalineFromAnyParry = BindShared(ParrySection, "AdrenalineFromAnyParry", true,
                "Every weapon and shield you can parry with gives parry adrenaline."
                + " Anything without its own amount gives as much as an average shield,"
                + " and its tooltip shows it.");

            // ---- Shields ----
            ShieldArmorWhileBlocking = BindShared(ShieldSection, "ArmorWhileBlocking", true,
                "While you hold a shield up, its block armor is added to your armor.");

            ShieldArmorMultiplier = BindShared(ShieldSection, "ArmorMultiplier",
                DefaultArmorMultiplier,
                new ConfigDescription(
                    "The shield's block armor is multiplied by this before it is added to"
                    + " your armor.",
                    new AcceptableValueRange<float>(MinArmorMultiplier, MaxArmorMultiplier)));

            // ---- Weapons ----
            WeaponArmorWhileBlocking = BindShared(WeaponSection, "ArmorWhileBlocking", true,
                "While you block with a weapon, its block armor is added to your armor,"
                + " like a shield.");

            WeaponArmorMultiplier = BindShared(WeaponSection, "ArmorMultiplier",
                DefaultArmorMultiplier,
                new ConfigDescription(
                    "The weapon's block armor is multiplied by this before it is added to"
                    + " your armor.",
                    new AcceptableValueRange<float>(MinArmorMultiplier, MaxArmorMultiplier)));

            // When on, Shields.Apply sets every shield's parry bonus to 1; when off, it restores
            // the bonus recorded from the prefab the first time Apply saw it.
            RemoveShieldParryBonus = BindShared(ShieldSection, "RemoveParryBonus", true,
                "Shields lose their parry bonus. Parrying with a shield still stops the"
                + " hit, the bonus just no longer adds to the block.");

            BucklerPenalty = BindShared(ShieldSection, "BucklerMovementPenalty",
                DefaultBucklerMovementPenalty,
                new ConfigDescription(
                    "Movement speed penalty, in percent, while a buckler is equipped.",
                    new AcceptableValueRange<float>(MinMovementPenalty, MaxMovementPenalty)));

            RoundPenalty = BindShared(ShieldSection, "RoundShieldMovementPenalty",
                DefaultRoundShieldMovementPenalty,
                new ConfigDescription(
                    "Movement speed penalty, in percent, while a round shield is equipped.",
                    new AcceptableValueRange<float>(MinMovementPenalty, MaxMovementPenalty)));

            TowerPenalty = BindShared(ShieldSection, "TowerShieldMovementPenalty",
                DefaultTowerShieldMovementPenalty,
                new ConfigDescription(
                    "Movement speed penalty, in percent, while a tower shield is equipped.",
                    new AcceptableValueRange<float>(MinMovementPenalty, MaxMovementPenalty)));

            // ---- Tower Shield ----
            TowerBlockCost = BindShared(ShieldSection, "TowerShieldBlockStaminaMultiplier",
                DefaultTowerBlockCost,
                new ConfigDescription(
                    "Blocking with a tower shield costs this much of the normal stamina."
                    + " 0.6 is 40% cheaper.",
                    new AcceptableValueRange<float>(MinBlockCost, MaxBlockCost)));

            BucklerBlockCost = BindShared(ShieldSection, "BucklerBlockStaminaMultiplier",
                DefaultBucklerBlockCost,
                new ConfigDescription(
                    "Blocking with a buckler costs this much of the normal stamina."
                    + " Bucklers are light and quick but take a lot out of you to block with.",
                    new AcceptableValueRange<float>(MinBlockCost, MaxBlockCost)));

            RoundBlockCost = BindShared(ShieldSection, "RoundShieldBlockStaminaMultiplier",
                DefaultRoundBlockCost,
                new ConfigDescription(
                    "Blocking with a round shield, or any other shield that isn't a"
                    + " buckler or tower shield, costs this much of the normal stamina.",
                    new AcceptableValueRange<float>(MinBlockCost, MaxBlockCost)));

            OverflowToStamina = BindShared(ShieldSection, "TowerShieldOverflowToStamina", true,
                "When a hit is too strong for your tower shield, the damage that gets"
                + " through comes out of your stamina instead of your health, for as long"
                + " as you have stamina.");

            StaminaPerDamage = BindShared(ShieldSection, "TowerShieldStaminaPerDamage",
                DefaultStaminaPerDamage,
                new ConfigDescription(
                    "Stamina used for each point of damage a tower shield soaks up this way.",
                    new AcceptableValueRange<float>(MinStaminaPerDamage, MaxStaminaPerDamage)));

            // Drop the cached creature tiers when the stagger settings change,
            // so new settings take effect without restarting the game.
            StaggerSkill.SettingChanged += (sender, args) => { CreatureTier.Clear(); };
            // Clear drops only the parsed settings; CreatureTier's spawn-list map is left alone,
            // since neither entry affects it.
            CreatureBiomes.SettingChanged += (sender, args) => { CreatureTier.Clear(); };
            // Reapply item changes when their settings change.
            AdrenalineFromAnyParry.SettingChanged += (sender, args) => { ParryAdrenaline.Apply(); };
            // Shields.Apply recomputes every shield in ObjectDB from the current values, movement
            // penalty and parry bonus together, so one handler serves all four entries; it does
            // nothing before ObjectDB exists.
            RemoveShieldParryBonus.SettingChanged += (sender, args) => { Shields.Apply(); };
            BucklerPenalty.SettingChanged += (sender, args) => { Shields.Apply(); };
            RoundPenalty.SettingChanged += (sender, args) => { Shields.Apply(); };
            TowerPenalty.SettingChanged += (sender, args) => { Shields.Apply(); };

            // Patched last, after every entry is bound, because patches such as the ObjectDB Awake
            // postfix read these entries; PatchAll applies every HarmonyPatch class in this
            // assembly.
            new Harmony(Guid).PatchAll();
        }

        // A shared entry, server controlled when ConditionalConfigSync is
        // installed.
        private ConfigEntry<T> BindShared<T>(string section, string key, T defaultValue,
            string description) => BindShared(section, key, defaultValue,
                new ConfigDescription(description));

        /// <summary>
        /// Every shared entry is registered as server controlled, so with ConditionalConfigSync it
        /// follows the server; without the sync plugin it is a plain local setting.
        /// </summary>
        private ConfigEntry<T> BindShared<T>(string section, string key, T defaultValue,
            ConfigDescription description)
        {
            ConfigEntry<T> entry = Config.Bind(section, key, defaultValue, description);
            // Without the sync plugin this branch is skipped, so ConfigSyncCompat and its
            // ConditionalConfigSync types are never touched.
            if (ConfigSyncAvailable)
                ConfigSyncCompat.AddConfigEntry(entry, serverControlled: true);
            return entry;
        }
    }
}
