using System;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using ConditionalConfigSync;
using ParryRework;
using UnityEngine;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace ParryRework.Tests
{
    /// <summary>
    /// Loads the plug-in once for the whole run, with ConditionalConfigSync installed, since
    /// Harmony patches are global to the process.
    /// </summary>
    public sealed class Game
    {
        /// <summary>
        /// The world and its spawn list are made first: CreatureTier reads the spawn lists once.
        /// </summary>
        public Game()
        {
            WorldGenerator.instance = new WorldGenerator();
            SpawnSystemList spawns = new GameObject("SpawnSystemList").AddComponent<SpawnSystemList>();
            Spawn(spawns, "Draugr", Heightmap.Biome.Swamp);
            Spawn(spawns, "Wolf", Heightmap.Biome.Mountain);
            Spawn(spawns, "Greyling", Heightmap.Biome.Plains | Heightmap.Biome.Meadows);
            Spawn(spawns, "Fenring", Heightmap.Biome.Ocean | Heightmap.Biome.Plains);
            Spawn(spawns, "Serpent", Heightmap.Biome.Ocean);
            Chainloader.Load(typeof(ConditionalConfigSyncPlugin), typeof(ParryReworkPlugin));
        }

        private static void Spawn(SpawnSystemList spawns, string prefab, Heightmap.Biome biome) =>
            spawns.m_spawners.Add(new SpawnSystem.SpawnData { m_prefab = new GameObject(prefab), m_biome = biome });

        public static ConfigFile Config => Chainloader.PluginInfos[ParryReworkPlugin.Guid].Instance.Config;
    }

    // One collection, so no two tests change settings at the same time.
    [CollectionDefinition(Name)]
    public sealed class PluginCollection : ICollectionFixture<Game>
    {
        public const string Name = "Plugin";
    }

    /// <summary>
    /// Puts every setting back to its default after each test.
    /// </summary>
    [Collection(PluginCollection.Name)]
    public abstract class PluginTest : IDisposable
    {
        // Seconds since the block was raised, inside the default parry window.
        protected const float InWindow = 0.1f;

        public void Dispose()
        {
            foreach (ConfigDefinition key in Game.Config.Keys)
                Game.Config[key].BoxedValue = Game.Config[key].DefaultValue;
        }

        // Changes a setting by its section and key, as a player would.
        protected static void Set(string section, string key, object value) =>
            Game.Config[new ConfigDefinition(section, key)].BoxedValue = value;

        protected static ItemDrop.ItemData Item(string name, ItemType type, float parryBonus = 1f,
            float adrenaline = 0f, float blockPower = 0f)
        {
            ItemDrop.ItemData item = new GameObject(name).AddComponent<ItemDrop>().m_itemData;
            item.m_shared.m_blockPower = blockPower;
            item.m_shared.m_itemType = type;
            item.m_shared.m_timedBlockBonus = parryBonus;
            item.m_shared.m_perfectBlockAdrenaline = adrenaline;
            return item;
        }

        // A player blocking with the item in the left hand since blockTimer seconds.
        protected static Player Blocking(ItemDrop.ItemData blocker, float blockTimer = InWindow, float skill = 0f)
        {
            Player player = new GameObject("Player").AddComponent<Player>();
            player.m_leftItem = blocker;
            player.m_blockTimer = blockTimer;
            player.GetSkills().CheatRaiseSkill("Blocking", skill);
            return player;
        }

        protected static Character Creature(string prefab, Vector3 at = default)
        {
            Character creature = new GameObject(prefab + "(Clone)").AddComponent<Character>();
            creature.transform.position = at;
            return creature;
        }

        // An ObjectDB holding the items: awake, so it is the instance, or not yet.
        protected static ObjectDB Database(bool awake, params ItemDrop.ItemData[] items)
        {
            var holder = new GameObject("ObjectDB");
            holder.SetActive(false);
            ObjectDB db = holder.AddComponent<ObjectDB>();
            foreach (ItemDrop.ItemData item in items)
                db.m_items.Add(item.m_dropPrefab);
            holder.SetActive(awake);
            return db;
        }
    }
}
