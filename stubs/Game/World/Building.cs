// Stand-in for the game's building and crafting data: Piece (+Requirement), PieceTable, Recipe and CraftingStation.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
    public bool m_enabled = true;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_recover = true;

        public int GetAmount(int qualityLevel)
        {
            // Ignores quality, unlike the game, which returns m_amount up to quality 1 and
            // (quality − 1) × the per-level amount above it.
            return m_amount;
        }
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class CraftingStation : MonoBehaviour
{
    private const float BuildRange = 20f;

    private static readonly List<CraftingStation> s_allStations = new List<CraftingStation>();

    public string m_name = "";
    public bool m_craftRequireFire;
    public bool m_craftRequireRoof;

    private void Awake()
    {
        s_allStations.Add(this);
    }

    private void OnDestroy()
    {
        s_allStations.Remove(this);
    }

    // The nearest live station of that name within range, or null.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static CraftingStation FindClosestStationInRange(string name, Vector3 point, float range)
    {
        CraftingStation best = null;
        float bestDistance = range;
        foreach (CraftingStation station in s_allStations)
        {
            if (station == null || station.m_name != name)
            {
                continue;
            }
            float distance = Vector3.Distance(station.transform.position, point);
            if (distance <= bestDistance)
            {
                best = station;
                bestDistance = distance;
            }
        }
        return best;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point)
    {
        // This stub uses one fixed range for every station, while the game checks each station
        // against its own build range.
        return FindClosestStationInRange(name, point, BuildRange);
    }
}
