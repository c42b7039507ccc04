// Stand-in for the game's world generation: ZoneSystem (+ZoneVegetation: zones made as the player enters them) and Heightmap's biome enums.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZoneSystem : MonoBehaviour
{
    public List<ZoneSystem.ZoneVegetation> m_vegetation = new List<ZoneSystem.ZoneVegetation>();

    public class ZoneVegetation
    {
        public string m_name;
        public GameObject m_prefab;
        public bool m_enable;
        public float m_min;
        public float m_max;
        public Heightmap.Biome m_biome;
        public Heightmap.BiomeArea m_biomeArea;
        public bool m_blockCheck;
        public bool m_forcePlacement;
        public float m_scaleMin;
        public float m_scaleMax;
        public float m_randTilt;
        public float m_chanceToUseGroundTilt;
        public float m_minAltitude;
        public float m_maxAltitude;
        public float m_minTilt;
        public float m_maxTilt;
        public int m_groupSizeMin;
        public int m_groupSizeMax;
        public float m_groupRadius;
        public bool m_inForest;
        public float m_forestTresholdMin;
        public float m_forestTresholdMax;
    }

    private const float ZoneSize = 64f;

    private readonly HashSet<Vector2i> m_generated = new HashSet<Vector2i>();

    // The zone the local player stands in is made on first entry; the first one seen is the saved world's start.
    private void Update()
    {
        if (Player.m_localPlayer == null)
        {
            return;
        }
        Vector3 p = Player.m_localPlayer.transform.position;
        var zone = new Vector2i(Mathf.FloorToInt((p.x + ZoneSize / 2f) / ZoneSize), Mathf.FloorToInt((p.z + ZoneSize / 2f) / ZoneSize));
        if (m_generated.Add(zone) && m_generated.Count > 1)
        {
            PlaceVegetation(zone, new Vector3(zone.x * ZoneSize, 0f, zone.y * ZoneSize));
        }
    }

    // The land's biome by distance from the world's centre: meadows, then black forest, then plains.
    private static Heightmap.Biome GetBiome(Vector3 point)
    {
        float d = new Vector2(point.x, point.z).magnitude;
        return d < 1000f ? Heightmap.Biome.Meadows : d < 3000f ? Heightmap.Biome.BlackForest : Heightmap.Biome.Plains;
    }

    // Places each enabled entry of the zone's biome, m_min to m_max of it at random points in the zone, and says what it placed.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void PlaceVegetation(Vector2i zoneID, Vector3 zoneCenterPos)
    {
        Heightmap.Biome biome = GetBiome(zoneCenterPos);
        var placed = new List<string>();
        foreach (ZoneVegetation veg in m_vegetation)
        {
            if (!veg.m_enable || veg.m_prefab == null || (veg.m_biome & biome) == 0)
            {
                continue;
            }
            int count = UnityEngine.Random.Range((int)veg.m_min, (int)veg.m_max + 1);
            for (int i = 0; i < count; i++)
            {
                var offset = new Vector3(UnityEngine.Random.Range(-ZoneSize / 2f, ZoneSize / 2f), 0f, UnityEngine.Random.Range(-ZoneSize / 2f, ZoneSize / 2f));
                Instantiate(veg.m_prefab, zoneCenterPos + offset, Quaternion.identity);
            }
            if (count > 0)
            {
                placed.Add(count + " x " + veg.m_prefab.name);
            }
        }
        System.Console.WriteLine("New land, zone " + zoneID + " (" + biome + "): placed " + (placed.Count == 0 ? "nothing" : string.Join(", ", placed)));
    }
}

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        BlackForest = 2,
        Plains = 4,
    }

    [Flags]
    public enum BiomeArea
    {
        Everything = 1,
    }
}
