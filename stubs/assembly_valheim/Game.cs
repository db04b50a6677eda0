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

public class Character : MonoBehaviour
{
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    private void Awake() => m_itemData.m_dropPrefab = gameObject;

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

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
