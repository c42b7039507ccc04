// The host's stand-in for the game's creature prefabs: a few monsters with health, an attack, AI and loot (boars and wolves tame and breed).
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    internal static class Creatures
    {
        private sealed class Kind
        {
            internal float Health;
            internal float Attack;
            internal bool Boss;
            internal bool Tameable;
            internal string[] Drops;
        }

        /// <summary>
        /// Each kind drops one of each listed item, and some lists differ from the game's, where
        /// trolls drop troll hide rather than coal and Eikthyr drops hard antler rather than deer
        /// hide.
        /// </summary>
        private static readonly Dictionary<string, Kind> Kinds = new Dictionary<string, Kind>(System.StringComparer.OrdinalIgnoreCase)
        {
            { "Boar", new Kind { Health = 10f, Attack = 10f, Tameable = true, Drops = new[] { "RawMeat", "LeatherScraps" } } },
            { "Neck", new Kind { Health = 5f, Attack = 6f, Drops = new[] { "FishRaw" } } },
            { "Deer", new Kind { Health = 10f, Attack = 5f, Drops = new[] { "DeerHide", "RawMeat" } } },
            { "Greyling", new Kind { Health = 40f, Attack = 12f, Drops = new[] { "Resin" } } },
            { "Skeleton", new Kind { Health = 60f, Attack = 20f, Drops = new[] { "BoneFragments" } } },
            { "Wolf", new Kind { Health = 80f, Attack = 25f, Tameable = true, Drops = new[] { "RawMeat" } } },
            { "Troll", new Kind { Health = 600f, Attack = 60f, Drops = new[] { "Coal" } } },
            { "Eikthyr", new Kind { Health = 500f, Attack = 40f, Boss = true, Drops = new[] { "DeerHide" } } },
            { "Player", null },
        };

        internal static bool IsCreature(string name)
        {
            return Kinds.ContainsKey(name);
        }

        internal static GameObject Spawn(string name, Vector3 at)
        {
            Kind kind = Kinds[name];
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = at;
            go.AddComponent<ZNetView>();
            go.AddComponent<Collider>().center = Vector3.up; // the body, around its centre point
            var character = go.AddComponent<Humanoid>();
            character.m_name = name;
            character.m_health = kind.Health;
            character.m_boss = kind.Boss;
            go.AddComponent<MonsterAI>();
            var drop = go.AddComponent<CharacterDrop>();
            foreach (string item in kind.Drops)
            {
                drop.m_drops.Add(new CharacterDrop.Drop { m_prefab = ObjectDB.instance.GetItemPrefab(item), m_amountMin = 1, m_amountMax = 1 });
            }
            if (kind.Tameable)
            {
                go.AddComponent<Tameable>();
                go.AddComponent<Procreation>();
            }
            go.SetActive(true);
            // The attack is an item the creature holds, as the game's monsters hold theirs.
            var attack = new ItemDrop.ItemData();
            attack.m_shared.m_name = name + "_attack";
            attack.m_shared.m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon;
            attack.m_shared.m_damages.m_blunt = kind.Attack;
            character.GetInventory().AddItem(attack);
            character.EquipItem(attack);
            return go;
        }
    }
}
