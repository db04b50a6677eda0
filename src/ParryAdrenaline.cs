using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ParryRework
{
    /// <summary>
    /// Rewrites the parry adrenaline of every weapon and shield prefab in ObjectDB, so that
    /// anything that can parry gives some, and its tooltip shows it.
    /// </summary>
    internal static class ParryAdrenaline
    {
        // An item with this much of its own gives none.
        private const float NoAdrenaline = 0f;
        /// <summary>
        /// Keyed by the SharedData instance, holding the amount from before this class first
        /// changed it.
        /// </summary>
        private static readonly Dictionary<ItemDrop.ItemData.SharedData, float> originals =
            new Dictionary<ItemDrop.ItemData.SharedData, float>();

        // Run from the ObjectDB patches and when AdrenalineFromAnyParry changes, so it reaches
        // every weapon and shield in ObjectDB.
        internal static void Apply()
        {
            ObjectDB db = ObjectDB.instance;
            if (db == null || db.m_items == null)
                return;

            var items = new List<ItemDrop.ItemData>();
            foreach (GameObject prefab in db.m_items)
            {
                ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (drop == null || !(Shields.IsShield(drop.m_itemData) || drop.m_itemData.IsWeapon()))
                    continue;
                items.Add(drop.m_itemData);
                // Recorded only the first time, because later runs would see amounts already
                // rewritten.
                if (!originals.ContainsKey(drop.m_itemData.m_shared))
                    originals[drop.m_itemData.m_shared] = drop.m_itemData.m_shared.m_perfectBlockAdrenaline;
            }

            // The shields' own amounts, averaged, is what an item without one gets.
            List<float> shields = items.Where(Shields.IsShield).Select(item => originals[item.m_shared]).ToList();
            float average = shields.Count > 0 ? shields.Average() : NoAdrenaline;
            foreach (ItemDrop.ItemData item in items)
            {
                float own = originals[item.m_shared];
                item.m_shared.m_perfectBlockAdrenaline =
                    ParryReworkPlugin.AdrenalineFromAnyParry.Value && own == NoAdrenaline ? average : own;
            }
        }
    }
}
