// Stand-in for the game's own assembly, which can't be had here. It holds only the members that
// the plug-in and the example call, named as the game names them, with the plainest bodies that
// do their part; it is not the game.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Heightmap
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512,
    }
}

public static class Utils
{
    // What the engine appends to the name of an object made from a prefab.
    private const string CloneMark = "(Clone)";

    public static string GetPrefabName(GameObject gameObject) =>
        gameObject.name.EndsWith(CloneMark)
            ? gameObject.name.Substring(0, gameObject.name.Length - CloneMark.Length) : gameObject.name;
}

/// <summary>
/// The world is a set of rings around its centre, one biome each; beyond them lies Ocean.
/// </summary>
public class WorldGenerator
{
    // Each ring's width.
    private const float RingWidth = 1000f;
    // The rings from the centre out.
    private static readonly Heightmap.Biome[] Rings =
    {
        Heightmap.Biome.Meadows, Heightmap.Biome.BlackForest, Heightmap.Biome.Swamp,
        Heightmap.Biome.Mountain, Heightmap.Biome.Plains, Heightmap.Biome.Mistlands,
        Heightmap.Biome.AshLands, Heightmap.Biome.DeepNorth,
    };

    public static WorldGenerator instance;

    public Heightmap.Biome GetBiome(Vector3 point)
    {
        int ring = (int)(Math.Sqrt(point.x * point.x + point.z * point.z) / RingWidth);
        return ring < Rings.Length ? Rings[ring] : Heightmap.Biome.Ocean;
    }
}

public class SpawnSystem : MonoBehaviour
{
    public class SpawnData
    {
        public bool m_enabled = true;
        public GameObject m_prefab;
        public Heightmap.Biome m_biome;
    }
}

public class SpawnSystemList : MonoBehaviour
{
    public List<SpawnSystem.SpawnData> m_spawners = new List<SpawnSystem.SpawnData>();
}

public class Skills
{
    public enum SkillType
    {
        None = 0,
        Blocking = 6,
    }

    private readonly Dictionary<SkillType, float> levels = new Dictionary<SkillType, float>();

    public float GetSkillLevel(SkillType skill) => levels.TryGetValue(skill, out float level) ? level : 0f;

    public void CheatRaiseSkill(string name, float value)
    {
        SkillType skill = Enum.Parse<SkillType>(name, true);
        levels[skill] = GetSkillLevel(skill) + value;
    }
}

public class HitData
{
    public DamageTypes m_damage;
    public Vector3 m_dir;
    private Character m_attacker;

    public struct DamageTypes
    {
        public float m_blunt;
        public float m_slash;
        public float m_pierce;

        public void Modify(float multiplier)
        {
            m_blunt *= multiplier;
            m_slash *= multiplier;
            m_pierce *= multiplier;
        }
    }

    public void SetAttacker(Character attacker) => m_attacker = attacker;

    public Character GetAttacker() => m_attacker;

    public void ApplyArmor(float ac)
    {
        m_damage.m_blunt = ApplyArmor(m_damage.m_blunt, ac);
        m_damage.m_slash = ApplyArmor(m_damage.m_slash, ac);
        m_damage.m_pierce = ApplyArmor(m_damage.m_pierce, ac);
    }

    // Damage less armor while the armor is under half the damage, else damage squared over four
    // times the armor.
    public static float ApplyArmor(float dmg, float ac)
    {
        if (dmg <= 0f)
            return dmg;
        return ac < dmg / 2f ? dmg - ac : dmg * dmg / (ac * 4f);
    }

    public float GetTotalBlockableDamage() => m_damage.m_blunt + m_damage.m_slash + m_damage.m_pierce;

    // Every damage type here is blockable.
    public float GetTotalDamage() => GetTotalBlockableDamage();

    // Stops that much of the blockable damage, in proportion over its types.
    public void BlockDamage(float damage)
    {
        float total = GetTotalBlockableDamage();
        if (total > 0f)
            m_damage.Modify(Math.Max(total - damage, 0f) / total);
    }
}

/// <summary>
/// While blocking, a hit goes through BlockAttack first; armor takes its share of what is left,
/// and the rest comes off health.
/// </summary>
public class Character : MonoBehaviour
{
    // Health at the start.
    private const float StartHealth = 100f;
    // The highest skill level.
    private const float MaxSkillLevel = 100f;

    private float health = StartHealth;
    private bool staggering;

    public void Damage(HitData hit)
    {
        if (IsBlocking())
            BlockAttack(hit, hit.GetAttacker());
        hit.ApplyArmor(GetBodyArmor());
        health -= hit.GetTotalDamage();
    }

    public virtual float GetBodyArmor() => 0f;

    protected virtual bool BlockAttack(HitData hit, Character attacker) => false;

    public virtual bool IsBlocking() => false;

    public void Stagger(Vector3 forceDirection) => staggering = true;

    public bool IsStaggering() => staggering;

    public float GetHealth() => health;

    public virtual float GetSkillLevel(Skills.SkillType skill) => 0f;

    public float GetSkillFactor(Skills.SkillType skill) => GetSkillLevel(skill) / MaxSkillLevel;

    public virtual void UseStamina(float stamina)
    {
    }
}

/// <summary>
/// Blocks with the current blocker while the block timer runs; the timer counts the seconds
/// since the block was raised, -1 while it is down.
/// </summary>
public class Humanoid : Character
{
    // The game's block stamina drain.
    private const float BlockStaminaDrain = 10f;
    // The block timer while no block is raised.
    private const float NoBlock = -1f;

    public ItemDrop.ItemData m_leftItem;
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_chestItem;
    public ItemDrop m_unarmedWeapon;
    public float m_blockStaminaDrain = BlockStaminaDrain;
    public float m_blockTimer = NoBlock;

    public override bool IsBlocking() => m_blockTimer >= 0f;

    public ItemDrop.ItemData GetCurrentBlocker() => m_leftItem ?? m_rightItem ?? m_unarmedWeapon?.m_itemData;

    protected override bool BlockAttack(HitData hit, Character attacker)
    {
        ItemDrop.ItemData blocker = GetCurrentBlocker();
        if (blocker == null)
            return false;
        hit.BlockDamage(blocker.GetBlockPower(GetSkillFactor(Skills.SkillType.Blocking)));
        UseStamina(m_blockStaminaDrain);
        return true;
    }
}

public class Player : Humanoid
{
    // Stamina at the start.
    private const float StartStamina = 100f;

    private readonly Skills m_skills = new Skills();
    private float m_stamina = StartStamina;
    private float m_adrenaline;

    public Skills GetSkills() => m_skills;

    public override float GetSkillLevel(Skills.SkillType skill) => m_skills.GetSkillLevel(skill);

    public float GetStamina() => m_stamina;

    public override void UseStamina(float stamina) => m_stamina = Math.Max(m_stamina - stamina, 0f);

    public void AddAdrenaline(float adrenaline) => m_adrenaline += adrenaline;

    public float GetAdrenaline() => m_adrenaline;

    // The armor the player wears.
    public override float GetBodyArmor() => m_chestItem != null ? m_chestItem.m_shared.m_armor : 0f;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    private void Awake() => m_itemData.m_dropPrefab = gameObject;

    public class ItemData
    {
        // The share of block power that full Block skill adds.
        private const float SkillBlockBonus = 0.5f;

        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        public float GetBaseBlockPower() => m_shared.m_blockPower;

        // Block skill adds up to half again.
        public float GetBlockPower(float skillFactor) => GetBaseBlockPower() * (1f + skillFactor * SkillBlockBonus);
        public bool IsWeapon() =>
            m_shared.m_itemType == ItemType.OneHandedWeapon || m_shared.m_itemType == ItemType.Bow
            || m_shared.m_itemType == ItemType.TwoHandedWeapon || m_shared.m_itemType == ItemType.Torch
            || m_shared.m_itemType == ItemType.TwoHandedWeaponLeft;

        public enum ItemType
        {
            None = 0,
            Material = 1,
            OneHandedWeapon = 3,
            Bow = 4,
            Shield = 5,
            Chest = 7,
            TwoHandedWeapon = 14,
            Torch = 15,
            TwoHandedWeaponLeft = 22,
        }

        public class SharedData
        {
            public ItemType m_itemType;
            public float m_movementModifier;
            public float m_timedBlockBonus = 1.5f;
            public float m_perfectBlockAdrenaline;
            public float m_blockPower;
            public float m_armor;
        }
    }
}

/// <summary>
/// The item database. Awake makes it the instance.
/// </summary>
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();

    private void Awake() => instance = this;

    public void CopyOtherDB(ObjectDB other) => m_items.AddRange(other.m_items);
}
