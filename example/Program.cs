// The start: plays the game's part and no more. It loads the plug-in through the stand-in loader,
// fills ObjectDB with three shields and a weapon, and prints what the plug-in made of each.
using System;
using BepInEx.Bootstrap;
using ParryRework;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;

internal static class Program
{
    private static void Main()
    {
        Chainloader.Load(typeof(ParryReworkPlugin));

        // Filled while inactive, so its Awake, and the plug-in's patch, see the items.
        var holder = new GameObject("ObjectDB");
        holder.SetActive(false);
        ObjectDB db = holder.AddComponent<ObjectDB>();
        db.m_items.Add(Item("ShieldBronzeBuckler", ItemType.Shield, parryBonus: 2.5f, adrenaline: 12f));
        db.m_items.Add(Item("ShieldWood", ItemType.Shield, parryBonus: 2f, adrenaline: 8f));
        db.m_items.Add(Item("ShieldWoodTower", ItemType.Shield, parryBonus: 1f, adrenaline: 0f));
        db.m_items.Add(Item("SwordIron", ItemType.OneHandedWeapon, parryBonus: 1.5f, adrenaline: 0f));
        holder.SetActive(true);

        foreach (GameObject prefab in db.m_items)
        {
            ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            Console.WriteLine($"{prefab.name,-20} movement {shared.m_movementModifier,6:0.00}"
                + $"  parry bonus {shared.m_timedBlockBonus,4:0.0}  parry adrenaline {shared.m_perfectBlockAdrenaline,4:0.0}");
        }
    }

    // An item prefab as the game names it.
    private static GameObject Item(string name, ItemType type, float parryBonus, float adrenaline)
    {
        var prefab = new GameObject(name);
        ItemDrop.ItemData.SharedData shared = prefab.AddComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_itemType = type;
        shared.m_timedBlockBonus = parryBonus;
        shared.m_perfectBlockAdrenaline = adrenaline;
        return prefab;
    }
}
