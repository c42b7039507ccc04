// Stand-in for the game's DropTable: the weighted loot of trees, rocks and plants.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class DropTable
{
    public class DropData
    {
        public GameObject m_item;
        public int m_stackMin = 1;
        public int m_stackMax = 1;
        public float m_weight = 1f;
    }

    public List<DropData> m_drops = new List<DropData>();
    public int m_dropMin = 1;
    public int m_dropMax = 1;
    public float m_dropChance = 1f;

    // Picks m_dropMin..m_dropMax entries by weight; each adds its stack, one list entry per item.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<GameObject> GetDropList()
    {
        List<GameObject> list = new List<GameObject>();
        if (m_drops.Count == 0 || Random.value > m_dropChance)
        {
            return list;
        }
        float total = 0f;
        foreach (DropData drop in m_drops)
        {
            total += drop.m_weight;
        }
        int picks = Random.Range(m_dropMin, m_dropMax + 1);
        // Picks may land on the same entry more than once; the game's table has a one-of-each flag
        // that draws each entry at most once, which this stub lacks.
        for (int i = 0; i < picks; i++)
        {
            float roll = Random.Range(0f, total);
            DropData chosen = m_drops[m_drops.Count - 1];
            foreach (DropData drop in m_drops)
            {
                roll -= drop.m_weight;
                if (roll <= 0f)
                {
                    chosen = drop;
                    break;
                }
            }
            int stack = Random.Range(chosen.m_stackMin, chosen.m_stackMax + 1);
            for (int n = 0; n < stack; n++)
            {
                list.Add(chosen.m_item);
            }
        }
        return list;
    }
}
