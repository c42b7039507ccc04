// Stand-in for the game's CharacterDrop: what a creature leaves when it dies.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class CharacterDrop : MonoBehaviour
{
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public float m_chance = 1f;
    }

    public List<Drop> m_drops = new List<Drop>();

    // Rolls every drop: its chance, then an amount between its bounds.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        List<KeyValuePair<GameObject, int>> list = new List<KeyValuePair<GameObject, int>>();
        foreach (Drop drop in m_drops)
        {
            if (drop.m_prefab == null || Random.value > drop.m_chance)
            {
                continue;
            }
            int amount = Random.Range(drop.m_amountMin, drop.m_amountMax + 1);
            if (amount > 0)
            {
                list.Add(new KeyValuePair<GameObject, int>(drop.m_prefab, amount));
            }
        }
        return list;
    }
}
