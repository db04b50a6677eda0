using System.Collections.Generic;
using UnityEngine;

namespace ParryRework
{
    /// <summary>
    /// Rewrites the shared data of every shield prefab in ObjectDB: movement penalty and parry
    /// bonus.
    /// </summary>
    internal static class Shields
    {
        // The movement penalties are percentages in the config, and the game
        // reads them as fractions.
        private const float Percent = 100f;
        // The parry bonus a shield gets when its own bonus is removed.
        internal const float NoParryBonus = 1f;
        // The names that mark the two named shield types, everything else is round.
        private const string TowerName = "tower";
        private const string BucklerName = "buckler";
        /// <summary>
        /// Keyed by the SharedData instance, holding the values from before this class first
        /// changed it.
        /// </summary>
        private static readonly Dictionary<ItemDrop.ItemData.SharedData, (float movement, float bonus)> originals =
            new Dictionary<ItemDrop.ItemData.SharedData, (float, float)>();

        internal static bool IsShield(ItemDrop.ItemData item) =>
            item != null && item.m_shared != null
            && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield;

        // Bucklers and tower shields are read from the prefab name.
        internal static bool IsBuckler(ItemDrop.ItemData item) =>
            IsShield(item) && item.m_dropPrefab != null
            && item.m_dropPrefab.name.ToLowerInvariant().Contains(BucklerName);

        /// <summary>
        /// False for an item with no drop prefab, like IsBuckler.
        /// </summary>
        internal static bool IsTower(ItemDrop.ItemData item) =>
            IsShield(item) && item.m_dropPrefab != null
            && item.m_dropPrefab.name.ToLowerInvariant().Contains(TowerName);

        // Run from the ObjectDB patches and when a config value changes, so it
        // reaches every shield in ObjectDB.
        internal static void Apply()
        {
            ObjectDB db = ObjectDB.instance;
            if (db == null || db.m_items == null)
                return;

            foreach (GameObject prefab in db.m_items)
            {
                ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (drop == null || !IsShield(drop.m_itemData))
                    continue;

                // Remember the prefab's own values, so turning the parry bonus
                // back on restores it instead of guessing.
                ItemDrop.ItemData.SharedData data = drop.m_itemData.m_shared;
                // Recorded only the first time, because later runs would see values already
                // rewritten.
                if (!originals.ContainsKey(data))
                    originals[data] = (data.m_movementModifier, data.m_timedBlockBonus);

                // The shield's name, lowercased, decides which penalty it carries:
                // "tower" and "buckler" get their own, every other shield the round one.
                string name = prefab.name.ToLowerInvariant();
                float penalty;
                // Tower is tested first, so a name containing both words gets the tower penalty.
                if (name.Contains(TowerName))
                    penalty = ParryReworkPlugin.TowerPenalty.Value;
                else if (name.Contains(BucklerName))
                    penalty = ParryReworkPlugin.BucklerPenalty.Value;
                else
                    penalty = ParryReworkPlugin.RoundPenalty.Value;

                // A 5 percent penalty becomes a modifier of -0.05.
                data.m_movementModifier = -penalty / Percent;
                data.m_timedBlockBonus = ParryReworkPlugin.RemoveShieldParryBonus.Value ? NoParryBonus
                    : originals[data].bonus;
            }
        }
    }

    // ObjectDB fills its items at Awake, so the movement penalties and the
    // removed parry bonus land there. CopyOtherDB is patched too, in case
    // another database is copied in after that.
    [HarmonyLib.HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class ObjectDBAwakePatch
    {
        /// <summary>
        /// Runs after ObjectDB.Awake has filled its items, so Apply finds every prefab.
        /// </summary>
        private static void Postfix()
        {
            Shields.Apply();
            ParryAdrenaline.Apply();
        }
    }

    /// <summary>
    /// Items copied in by CopyOtherDB get the same changes.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    internal static class ObjectDBCopyPatch
    {
        private static void Postfix()
        {
            Shields.Apply();
            ParryAdrenaline.Apply();
        }
    }
}
