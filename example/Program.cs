// The start: plays the game's part and no more. It loads the plug-in through the stand-in loader,
// fills ObjectDB with three shields and a weapon, and prints what the plug-in made of each; then
// a player at Block skill 35 takes a few hits.
using System;
using BepInEx.Bootstrap;
using ParryRework;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;

internal static class Program
{
    // The player's Block skill.
    private const float BlockSkill = 35f;
    // Seconds since the block was raised: inside and outside the default parry window.
    private const float EarlyBlock = 0.1f;
    private const float LateBlock = 0.5f;
    // A bronze chest piece's armor.
    private const float ChestArmor = 8f;

    private static void Main()
    {
        Chainloader.Load(typeof(ParryReworkPlugin));

        // Filled while inactive, so its Awake, and the plug-in's patch, see the items.
        var holder = new GameObject("ObjectDB");
        holder.SetActive(false);
        ObjectDB db = holder.AddComponent<ObjectDB>();
        db.m_items.Add(Item("ShieldBronzeBuckler", ItemType.Shield, parryBonus: 2.5f, adrenaline: 12f, blockPower: 15f));
        db.m_items.Add(Item("ShieldWood", ItemType.Shield, parryBonus: 2f, adrenaline: 8f, blockPower: 20f));
        db.m_items.Add(Item("ShieldWoodTower", ItemType.Shield, parryBonus: 1f, adrenaline: 0f, blockPower: 40f));
        db.m_items.Add(Item("SwordIron", ItemType.OneHandedWeapon, parryBonus: 1.5f, adrenaline: 0f, blockPower: 10f));
        holder.SetActive(true);

        foreach (GameObject prefab in db.m_items)
        {
            ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            Console.WriteLine($"{prefab.name,-20} movement {shared.m_movementModifier,6:0.00}"
                + $"  parry bonus {shared.m_timedBlockBonus,4:0.0}  parry adrenaline {shared.m_perfectBlockAdrenaline,4:0.0}");
        }

        // A world and its spawn list: a Draugr counts as the Swamp, a Wolf as the Mountain.
        WorldGenerator.instance = new WorldGenerator();
        SpawnSystemList spawns = new GameObject("SpawnSystemList").AddComponent<SpawnSystemList>();
        spawns.m_spawners.Add(new SpawnSystem.SpawnData { m_prefab = new GameObject("Draugr"), m_biome = Heightmap.Biome.Swamp });
        spawns.m_spawners.Add(new SpawnSystem.SpawnData { m_prefab = new GameObject("Wolf"), m_biome = Heightmap.Biome.Mountain });

        ItemDrop.ItemData round = db.m_items[1].GetComponent<ItemDrop>().m_itemData;
        ItemDrop.ItemData tower = db.m_items[2].GetComponent<ItemDrop>().m_itemData;
        Hit("Round shield parry, Swamp Draugr", round, EarlyBlock, "Draugr", damage: 30f);
        Hit("Round shield parry, Mountain Wolf", round, EarlyBlock, "Wolf", damage: 30f);
        Hit("Round shield late block, Draugr", round, LateBlock, "Draugr", damage: 30f);
        Hit("Tower shield block, 120 damage", tower, LateBlock, "Draugr", damage: 120f);

        // A player's armor: a chest piece, and a round shield raised on top.
        Player guard = new GameObject("Player").AddComponent<Player>();
        guard.m_chestItem = new ItemDrop.ItemData { m_shared = { m_itemType = ItemType.Chest, m_armor = ChestArmor } };
        guard.m_leftItem = round;
        Console.Write($"Armor {guard.GetBodyArmor()} before blocking, ");
        guard.m_blockTimer = EarlyBlock;
        Console.WriteLine($"{guard.GetBodyArmor()} while blocking with the round shield");
    }

    // A fresh player blocks one blunt hit from a new creature through the game's Character.Damage.
    private static void Hit(string what, ItemDrop.ItemData shield, float blockTimer, string creature, float damage)
    {
        Player player = new GameObject("Player").AddComponent<Player>();
        player.GetSkills().CheatRaiseSkill("Blocking", BlockSkill);
        player.m_leftItem = shield;
        player.m_blockTimer = blockTimer;
        Character attacker = new GameObject(creature + "(Clone)").AddComponent<Character>();
        var hit = new HitData { m_damage = { m_blunt = damage } };
        hit.SetAttacker(attacker);
        player.Damage(hit);
        Console.WriteLine($"{what,-34} health {player.GetHealth(),5:0.#}  stamina {player.GetStamina(),5:0.#}"
            + $"  adrenaline {player.GetAdrenaline(),4:0.#}  staggered {attacker.IsStaggering()}");
    }

    // An item prefab as the game names it.
    private static GameObject Item(string name, ItemType type, float parryBonus, float adrenaline, float blockPower)
    {
        var prefab = new GameObject(name);
        ItemDrop.ItemData.SharedData shared = prefab.AddComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_itemType = type;
        shared.m_timedBlockBonus = parryBonus;
        shared.m_perfectBlockAdrenaline = adrenaline;
        shared.m_blockPower = blockPower;
        return prefab;
    }
}
