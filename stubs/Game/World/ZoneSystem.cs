// Stand-in for the game's world generation: ZoneSystem (+ZoneVegetation) and Heightmap's biome enums.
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

    // Places the zone's vegetation; the stand-in has no terrain, so nothing is placed.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void PlaceVegetation()
    {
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
