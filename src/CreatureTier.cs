using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace ParryRework
{
    /// <summary>
    /// Maps an attacker to a biome, and that biome to the Block skill a parry needs to stagger it.
    /// Parsed settings and spawn data are cached.
    /// </summary>
    internal static class CreatureTier
    {
        // The rank given to a biome missing from the order below.
        private const int UnknownBiomeRank = 2;
        // The settings' pair and list separators.
        private const char Separator = ',';
        private const char PairMark = '=';
        // Parts in one Key=Value pair.
        private const int PairParts = 2;
        // Every land biome in progression order, for finding the lowest one a
        // spawn entry flags.
        private static readonly Heightmap.Biome[] Order =
        {
            Heightmap.Biome.Meadows,
            Heightmap.Biome.BlackForest,
            Heightmap.Biome.Swamp,
            Heightmap.Biome.Mountain,
            Heightmap.Biome.Plains,
            Heightmap.Biome.Mistlands,
            Heightmap.Biome.AshLands,
            Heightmap.Biome.DeepNorth,
        };
        // What the spawn lists say: creature prefab name to the lowest biome
        // that may naturally spawn it. Read once the lists are loaded.
        private static Dictionary<string, Heightmap.Biome> spawnBiomes;
        // User overrides, always winning so the config is the last word.
        private static Dictionary<string, Heightmap.Biome> overrides;
        // Biome name to the Block skill a parry needs against it.
        private static Dictionary<Heightmap.Biome, int> levels;

        /// <summary>
        /// The next lookup re-parses both settings. Spawn data stays cached.
        /// </summary>
        internal static void Clear()
        {
            overrides = null;
            levels = null;
        }

        // The Block skill a parry needs against this attacker, read from the
        // current settings.
        internal static int RequiredLevel(Character attacker)
        {
            Heightmap.Biome biome = BiomeOf(attacker);
            // A biome missing from the setting leaves level at 0.
            Levels().TryGetValue(biome, out int level);
            return level;
        }

        // ---- Config parsing ----
        private static Dictionary<Heightmap.Biome, int> Levels()
        {
            if (levels != null)
                return levels;

            levels = new Dictionary<Heightmap.Biome, int>();
            foreach (string pair in ParryReworkPlugin.StaggerSkill.Value.Split(Separator))
            {
                string[] parts = pair.Split(PairMark);
                // A malformed pair is skipped without notice. A repeated biome keeps its last
                // value, so "Swamp=30,Swamp=35" gives 35.
                if (parts.Length == PairParts
                    && Enum.TryParse(parts[0].Trim(), true, out Heightmap.Biome biome)
                    && int.TryParse(parts[1].Trim(), NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out int level))
                    levels[biome] = level;
            }
            return levels;
        }

        // The biome a creature counts as: an explicit override, then the biome
        // its spawn data places it in, then the world where it stands.
        private static Heightmap.Biome BiomeOf(Character attacker)
        {
            string prefab = Utils.GetPrefabName(attacker.gameObject);
            if (Overrides().TryGetValue(prefab, out Heightmap.Biome chosen))
                return chosen;
            if (SpawnBiomes().TryGetValue(prefab, out Heightmap.Biome spawns))
                return spawns;
            // With no world generator, for example outside a loaded world, the creature counts as
            // Meadows.
            return WorldGenerator.instance == null
                ? Heightmap.Biome.Meadows : WorldGenerator.instance.GetBiome(attacker.transform.position);
        }

        private static Dictionary<string, Heightmap.Biome> Overrides()
        {
            if (overrides != null)
                return overrides;

            // Keys ignore case, so "Troll" and "troll" hit the same override.
            overrides = new Dictionary<string, Heightmap.Biome>(StringComparer.OrdinalIgnoreCase);
            foreach (string raw in ParryReworkPlugin.CreatureBiomes.Value.Split(Separator))
            {
                string[] parts = raw.Split(PairMark);
                if (parts.Length == PairParts
                    && Enum.TryParse(parts[1].Trim(), true, out Heightmap.Biome biome))
                    overrides[parts[0].Trim()] = biome;
            }
            return overrides;
        }

        // ---- Spawn data ----
        private static Dictionary<string, Heightmap.Biome> SpawnBiomes()
        {
            // An empty result is rebuilt on the next call, so a lookup made before the spawn lists
            // load does not cache an empty map forever.
            if (spawnBiomes != null && spawnBiomes.Count > 0)
                return spawnBiomes;

            spawnBiomes = new Dictionary<string, Heightmap.Biome>(StringComparer.OrdinalIgnoreCase);
            foreach (SpawnSystemList list in Resources.FindObjectsOfTypeAll<SpawnSystemList>())
            {
                if (list == null || list.m_spawners == null)
                    continue;
                foreach (SpawnSystem.SpawnData data in list.m_spawners)
                {
                    if (data == null || !data.m_enabled || data.m_prefab == null)
                        continue;
                    Heightmap.Biome biome = Lowest(data.m_biome);
                    if (biome == Heightmap.Biome.None)
                        continue;
                    string name = data.m_prefab.name;
                    // A prefab listed by several spawners keeps the lowest-ranked biome. Swamp and
                    // Mountain entries give Swamp, and on equal rank the first one seen stays.
                    if (!spawnBiomes.TryGetValue(name, out Heightmap.Biome known)
                        || Rank(biome) < Rank(known))
                        spawnBiomes[name] = biome;
                }
            }
            return spawnBiomes;
        }

        // The lowest biome set in the flags, so a multi biome spawn counts as
        // its weakest possible spawn; else Ocean if flagged, else None.
        private static Heightmap.Biome Lowest(Heightmap.Biome flags)
        {
            // Order decides the result, so Meadows|Plains gives Meadows.
            foreach (Heightmap.Biome biome in Order)
            {
                if ((flags & biome) != 0)
                    return biome;
            }
            // Ocean is returned only when no land biome is flagged.
            return (flags & Heightmap.Biome.Ocean) != 0
                ? Heightmap.Biome.Ocean : Heightmap.Biome.None;
        }

        private static int Rank(Heightmap.Biome biome)
        {
            int index = Array.IndexOf(Order, biome);
            // Any biome outside Order, such as Ocean, ranks 2, level with Swamp.
            return index >= 0 ? index : UnknownBiomeRank;
        }
    }
}
