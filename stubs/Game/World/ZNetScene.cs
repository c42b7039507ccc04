// Stand-in for the game's ZNetScene: the list of network prefabs and its lookup by name.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();

    private Dictionary<string, GameObject> m_namedPrefabs = new Dictionary<string, GameObject>();

    // Indexes m_prefabs by name; the first prefab with a name wins.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        m_namedPrefabs = new Dictionary<string, GameObject>();
        foreach (GameObject prefab in m_prefabs)
        {
            if (prefab != null && !m_namedPrefabs.ContainsKey(prefab.name))
            {
                m_namedPrefabs[prefab.name] = prefab;
            }
        }
    }

    public GameObject GetPrefab(string name)
    {
        GameObject prefab;
        return name != null && m_namedPrefabs.TryGetValue(name, out prefab) ? prefab : null;
    }
}
