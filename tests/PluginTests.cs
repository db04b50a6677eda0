/*
 * Checks the plugin's wiring outside combat. It covers which settings the server controls through
 * ConfigSync, how shields in an ObjectDB get movement penalties and parry bonus changes that
 * follow setting edits, and how items with no perfect-block adrenaline are given a value. Original
 * item values must survive, since switching a setting back restores them.
 */
using System.Linq;
using BepInEx.Configuration;
using ConditionalConfigSync;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace ParryRework.Tests
{
    public class PluginTests : PluginTest
    {
        // Bound locally: the lock goes through the locking call, LogStagger is each player's own.
        private const string LockKey = "Lock Configuration";
        private const string LogStaggerKey = "LogStagger";
        /// <summary>
        /// Lock Configuration and LogStagger are the two entries left out of sync; the count check
        /// at the end fails if any other entry is skipped or an extra one is added.
        /// </summary>
        private const int LocalEntries = 2;
        /// <summary>
        /// Decimal places for float comparisons, since penalties are stored as fractions like
        /// -0.03.
        /// </summary>
        private const int Places = 3;

        [Fact]
        public void SharedSettingsAreServerControlled()
        {
            // Single fails if the plugin registered its ConfigSync zero or several times under its
            // Guid.
            ConfigSync sync = ConfigSync.configSyncs.Single(s => s.Name == ParryReworkPlugin.Guid);
            foreach (ConfigDefinition key in Game.Config.Keys)
            {
                ConfigEntryBase entry = Game.Config[key];
                if (key.Key == LockKey)
                    Assert.Same(entry, sync.LockingConfigEntry);
                if (key.Key == LockKey || key.Key == LogStaggerKey)
                    Assert.False(sync.ConfigEntries.ContainsKey(entry), key.Key);
                else
                    Assert.Equal(ConfigSyncMode.ServerControlled, sync.ConfigEntries[entry]);
            }
            Assert.Equal(Game.Config.Keys.Count - LocalEntries, sync.ConfigEntries.Count);
        }

        [Fact]
        public void ObjectDBGivesShieldsPenaltiesAndSettingsReapply()
        {
            ItemDrop.ItemData buckler = Item("ShieldBronzeBuckler", ItemType.Shield, 2.5f);
            ItemDrop.ItemData round = Item("ShieldWood", ItemType.Shield, 2f);
            ItemDrop.ItemData tower = Item("ShieldWoodTower", ItemType.Shield, 1.2f);
            ObjectDB db = Database(true, buckler, round);
            // The tower comes in through CopyOtherDB from a second database and must be patched
            // the same as items loaded directly.
            db.CopyOtherDB(Database(false, tower));

            Assert.Equal(-0.03f, buckler.m_shared.m_movementModifier, Places);
            Assert.Equal(-0.05f, round.m_shared.m_movementModifier, Places);
            Assert.Equal(-0.08f, tower.m_shared.m_movementModifier, Places);
            // By default every shield's timed block bonus is forced to 1.
            Assert.All(new[] { buckler, round, tower }, item => Assert.Equal(1f, item.m_shared.m_timedBlockBonus));

            Set("Shields", "TowerShieldMovementPenalty", 20f);
            Set("Shields", "BucklerMovementPenalty", 1f);
            Set("Shields", "RoundShieldMovementPenalty", 0f);
            Set("Shields", "RemoveParryBonus", false);
            // Penalties are percentages applied as negative movement modifiers: 20 becomes -0.2,
            // and 0 removes the penalty.
            Assert.Equal(-0.2f, tower.m_shared.m_movementModifier, Places);
            Assert.Equal(-0.01f, buckler.m_shared.m_movementModifier, Places);
            Assert.Equal(0f, round.m_shared.m_movementModifier, Places);
            // Turning RemoveParryBonus off restores each shield's own bonus, so the originals must
            // have been kept.
            Assert.Equal(new[] { 2.5f, 2f, 1.2f }, new[] { buckler, round, tower }.Select(i => i.m_shared.m_timedBlockBonus));
        }

        [Fact]
        public void ItemsWithoutAdrenalineGetTheShieldAverage()
        {
            ItemDrop.ItemData buckler = Item("ShieldBronzeBuckler", ItemType.Shield, adrenaline: 12f);
            ItemDrop.ItemData round = Item("ShieldWood", ItemType.Shield, adrenaline: 9f);
            ItemDrop.ItemData tower = Item("ShieldWoodTower", ItemType.Shield);
            ItemDrop.ItemData sword = Item("SwordIron", ItemType.OneHandedWeapon);
            ItemDrop.ItemData knife = Item("KnifeFlint", ItemType.OneHandedWeapon, adrenaline: 5f);
            ItemDrop.ItemData wood = Item("Wood", ItemType.Material);
            Database(true, buckler, round, tower, sword, knife, wood);

            float[] Amounts() => new[] { buckler, round, tower, sword, knife, wood }
                .Select(i => i.m_shared.m_perfectBlockAdrenaline).ToArray();
            // The 7 filled into the tower and the sword is the mean over all three shields,
            // counting the tower's own 0: (12 + 9 + 0) / 3 = 7. The knife keeps its 5 and the
            // material Wood gets nothing.
            Assert.Equal(new[] { 12f, 9f, 7f, 7f, 5f, 0f }, Amounts());
            Set("Parry", "AdrenalineFromAnyParry", false);
            // With the option off, the filled-in values go back to 0 while set amounts stay.
            Assert.Equal(new[] { 12f, 9f, 0f, 0f, 5f, 0f }, Amounts());
        }
    }
}
