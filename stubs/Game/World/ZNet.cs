// Stand-in for the game's network layer used in single player: ZNet (world time, and whether this process is the server), ZNetView, ZDO and ZDOVars.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    // Host hook: false once this process has joined another's server.
    public bool m_isServer = true;

    private static readonly DateTime s_epoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private void Awake()
    {
        instance = this;
    }

    // World time: a fixed epoch plus the seconds the host has run.
    public DateTime GetTime()
    {
        return s_epoch.AddSeconds(Time.time);
    }

    public bool IsServer()
    {
        return m_isServer;
    }
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    // A fresh ZDO per live object, so clones do not share their prefab's store.
    private void Awake()
    {
        m_zdo = new ZDO();
    }

    public bool IsValid()
    {
        return true;
    }

    public bool IsOwner()
    {
        return true;
    }

    public ZDO GetZDO()
    {
        if (m_zdo == null)
        {
            m_zdo = new ZDO();
        }
        return m_zdo;
    }
}

// A key-value store; string keys are stored under their stable hash, as the game does.
public class ZDO
{
    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
    private readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();
    private readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();

    public void Set(string name, float value)
    {
        m_floats[name.GetStableHashCode()] = value;
    }

    public void Set(string name, long value)
    {
        m_longs[name.GetStableHashCode()] = value;
    }

    public void Set(string name, string value)
    {
        m_strings[name.GetStableHashCode()] = value;
    }

    public float GetFloat(string name, float defaultValue = 0f)
    {
        float value;
        return m_floats.TryGetValue(name.GetStableHashCode(), out value) ? value : defaultValue;
    }

    public long GetLong(int hash, long defaultValue = 0L)
    {
        long value;
        return m_longs.TryGetValue(hash, out value) ? value : defaultValue;
    }

    public long GetLong(string name, long defaultValue = 0L)
    {
        return GetLong(name.GetStableHashCode(), defaultValue);
    }

    public string GetString(string name, string defaultValue = "")
    {
        string value;
        return m_strings.TryGetValue(name.GetStableHashCode(), out value) ? value : defaultValue;
    }
}

public static class ZDOVars
{
    public static readonly int s_creator = "creator".GetStableHashCode();
}
