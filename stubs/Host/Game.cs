// The host's stand-in for the game itself: the start-up order, the local player, the frame loop and the typed game verbs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    public static class Game
    {
        private const float FrameTime = 0.05f;
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private static readonly Dictionary<Type, MethodInfo> s_updates = new Dictionary<Type, MethodInfo>();
        private static int s_spawned;

        private static string s_profile;
        // Each player's character as its own client last saved it, while another is the local one.
        private static readonly Dictionary<Player, byte[]> s_characters = new Dictionary<Player, byte[]>();
        private static GameObject s_pluginObject;

        public static Player LocalPlayer => Player.m_localPlayer;

        /// <summary>The game's start: plug-in Awake, the main menu's object database, then the world's scene, object database, player, saved profile, UI.</summary>
        public static void Start(string dataDir)
        {
            Paths.ConfigPath = Directory.CreateDirectory(Path.Combine(dataDir, "config")).FullName;
            s_profile = Path.Combine(dataDir, "player.fch");

            s_pluginObject = new GameObject("BepInEx_Manager");
            s_pluginObject.AddComponent<Seldenor.Plugin>();

            // The main menu: its object database wakes and registers its items, with no scene yet.
            var items = Donors.Items();
            var menu = NewObjectDB(items);
            menu.UpdateRegisters();
            UnityEngine.Object.Destroy(menu.gameObject);

            // The world: scene, object database, player.
            var sceneObject = new GameObject("_NetScene");
            sceneObject.SetActive(false);
            var scene = sceneObject.AddComponent<ZNetScene>();
            scene.m_prefabs.AddRange(Donors.Prefabs(items));
            sceneObject.AddComponent<ZNetView>();
            new GameObject("_ZNet").AddComponent<ZNet>();
            sceneObject.SetActive(true);
            new GameObject("_ZoneSystem").AddComponent<ZoneSystem>().m_vegetation.AddRange(Donors.Vegetation(scene));

            var db = NewObjectDB(items);
            // The game registers its items again once the database has woken (and read what is food).
            db.UpdateRegisters();

            var console = new GameObject("_Console").AddComponent<Console>();
            Console.instance = console;
            new GameObject("_Hud").AddComponent<MessageHud>();
            new GameObject("_InventoryGui").AddComponent<InventoryGui>();
            Chat.instance = new GameObject("_Chat").AddComponent<Chat>();

            SpawnPlayer("Player", Vector3.zero, true);
            // The character has chosen its power at the first boss stone (F uses it).
            LocalPlayer.m_guardianPower = db.GetStatusEffect("GP_Eikthyr".GetStableHashCode());

            // A new character is saved once, as the game does on creating it, and then loaded.
            if (!File.Exists(s_profile))
            {
                Quit();
            }
            LocalPlayer.Load(new ZPackage(File.ReadAllBytes(s_profile)));

            GUIManager.RaiseCustomGUIAvailable();
        }

        /// <summary>The game's object database (its _GameMain object) with the donor items and status effects, woken.</summary>
        private static ObjectDB NewObjectDB(List<GameObject> items)
        {
            var dbObject = new GameObject("_GameMain");
            dbObject.SetActive(false);
            var db = dbObject.AddComponent<ObjectDB>();
            db.m_items.AddRange(items);
            db.m_StatusEffects.AddRange(Donors.StatusEffects());
            dbObject.SetActive(true);
            return db;
        }

        private static Player SpawnPlayer(string name, Vector3 position, bool local)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = position;
            go.AddComponent<ZNetView>();
            go.AddComponent<Collider>().center = Vector3.up; // the body, around its centre point
            var player = go.AddComponent<Player>();
            player.m_name = name;
            player.m_playerName = name;
            if (local)
            {
                Player.m_localPlayer = player;
            }
            go.SetActive(true);
            return player;
        }

        /// <summary>Runs one typed line; false once the line was quit.</summary>
        public static bool Run(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            try
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "quit":
                        Quit();
                        return false;
                    case "press":
                        Press(words);
                        return true;
                    case "wait":
                        Wait(words.Length > 1 ? float.Parse(words[1], Inv) : 1f);
                        return true;
                    case "raiseskill":
                        RaiseSkill(words);
                        return true;
                    case "spawn":
                        Spawn(words);
                        return true;
                    case "hit":
                        Hit(words.Length > 1 ? words[1] : null);
                        return true;
                    case "secondary":
                        Hit(words.Length > 1 ? words[1] : null, true);
                        return true;
                    case "struck":
                        Struck(words.Length > 1 ? words[1] : null);
                        return true;
                    case "fall":
                        Fall(float.Parse(words.Length > 1 ? words[1] : "", Inv));
                        return true;
                    case "block":
                        LocalPlayer.SetBlocking(words.Length < 2 || words[1] != "off");
                        System.Console.WriteLine(LocalPlayer.IsBlocking() ? "Guard raised." : "Guard lowered.");
                        return true;
                    case "sneak":
                        LocalPlayer.SetCrouch(words.Length < 2 || words[1] != "off");
                        System.Console.WriteLine(LocalPlayer.IsCrouching() ? "Crouching." : "Standing.");
                        return true;
                    case "jump":
                        Jump();
                        return true;
                    case "dodge":
                        Dodge();
                        return true;
                    case "me":
                        ShowFigures();
                        return true;
                    case "equip":
                        Equip(words);
                        return true;
                    case "put":
                        Put(words);
                        return true;
                    case "inventory":
                        ToggleInventory();
                        return true;
                    case "point":
                        Point(words);
                        return true;
                    case "mouse":
                        Input.MoveMouse(ReadPoint(words));
                        Frame();
                        return true;
                    case "wheel":
                        Input.Scroll(float.Parse(words.Length > 1 ? words[1] : "", Inv));
                        Frame();
                        return true;
                    case "drag":
                        Drag(ReadPoint(words));
                        return true;
                    case "use":
                        Use(words.Length > 1 ? words[1] : null);
                        return true;
                    case "eat":
                        Eat(words);
                        return true;
                    case "craft":
                        Craft(words);
                        return true;
                    case "feed":
                        Feed(words);
                        return true;
                    case "walk":
                        Walk(float.Parse(words.Length > 1 ? words[1] : "", Inv));
                        return true;
                    case "chat":
                        Say(line.Trim().Substring(words[0].Length).Trim());
                        return true;
                    case "screen":
                        PrintScreen();
                        return true;
                    case "click":
                        Click(words, PointerEventData.InputButton.Left);
                        return true;
                    case "rclick":
                        Click(words, PointerEventData.InputButton.Right);
                        return true;
                    case "as":
                        As(words, line.Trim().Substring(words[0].Length).Trim());
                        return true;
                    case "join":
                        Join(words);
                        return true;
                }
                Console.instance.TryRunCommand(line);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException)
            {
                System.Console.WriteLine("Bad line: " + ex.Message);
            }
            return true;
        }

        /// <summary>Uses an inventory item as the game's inventory screen does: equips it, or unequips it when worn.</summary>
        private static void Equip(string[] words)
        {
            var item = words.Length < 2 ? null : ItemNamed(LocalPlayer.GetInventory(), words[1]);
            if (item == null)
            {
                System.Console.WriteLine(words.Length < 2 ? "Usage: equip <item>" : "No '" + words[1] + "' in the inventory.");
                return;
            }
            if (item.m_equipped)
            {
                LocalPlayer.UnequipItem(item);
            }
            else
            {
                LocalPlayer.EquipItem(item);
            }
            var worn = LocalPlayer.GetInventory().GetAllItems().FindAll(i => i.m_equipped).ConvertAll(i => i.m_dropPrefab.name);
            System.Console.WriteLine("Equipped: " + (worn.Count == 0 ? "nothing" : string.Join(", ", worn)));
        }

        /// <summary>The first item in the inventory whose prefab has that name (any case), or null.</summary>
        private static ItemDrop.ItemData ItemNamed(Inventory inventory, string name)
        {
            return inventory.GetAllItems().Find(i => i.m_dropPrefab != null
                && string.Equals(i.m_dropPrefab.name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Opens the inventory screen, or closes it when open (the game's Tab).</summary>
        private static void ToggleInventory()
        {
            if (InventoryGui.IsVisible())
            {
                InventoryGui.instance.Hide();
                System.Console.WriteLine("Inventory closed.");
                return;
            }
            InventoryGui.instance.Show(null);
            System.Console.WriteLine("Inventory open.");
        }

        /// <summary>Moves the pointer over an item's slot in the open inventory; one frame runs, in which the grid sees it.</summary>
        private static void Point(string[] words)
        {
            if (!InventoryGui.IsVisible())
            {
                System.Console.WriteLine("The inventory is not open.");
                return;
            }
            var item = words.Length < 2 ? null : ItemNamed(LocalPlayer.GetInventory(), words[1]);
            if (item == null)
            {
                System.Console.WriteLine(words.Length < 2 ? "Usage: point <item>" : "No '" + words[1] + "' in the inventory.");
                return;
            }
            InventoryGui.instance.m_playerGrid.m_pointedSlot = item.m_gridPos;
            Frame();
            System.Console.WriteLine("Pointing at " + item.m_dropPrefab.name + " " + item.m_gridPos + ".");
        }

        /// <summary>Moves items from the inventory into the nearest placed container, as dragging them into an open chest does, and shows what it holds.</summary>
        private static void Put(string[] words)
        {
            Container nearest = null;
            foreach (var c in UnityEngine.Object.FindObjectsOfType<Container>())
            {
                if (Closer(c, nearest))
                {
                    nearest = c;
                }
            }
            if (nearest == null)
            {
                System.Console.WriteLine("No container placed nearby.");
                return;
            }
            var from = LocalPlayer.GetInventory();
            var to = nearest.GetInventory();
            if (words.Length > 1)
            {
                int count = words.Length > 2 ? int.Parse(words[2], Inv) : 1;
                var item = ItemNamed(from, words[1]);
                if (item == null || from.CountItems(item.m_shared.m_name) < count)
                {
                    System.Console.WriteLine("Not " + count + " x '" + words[1] + "' in the inventory.");
                    return;
                }
                from.RemoveItem(item.m_shared.m_name, count);
                to.AddItem(item.m_dropPrefab, count);
            }
            var held = to.GetAllItems().ConvertAll(i => i.m_stack + " x " + (i.m_dropPrefab != null ? i.m_dropPrefab.name : i.m_shared.m_name));
            System.Console.WriteLine(nearest.name + " holds: " + (held.Count == 0 ? "nothing" : string.Join(", ", held)));
        }

        /// <summary>Saves the profile and ends the session.</summary>
        public static void Quit()
        {
            var pkg = new ZPackage();
            LocalPlayer.Save(pkg);
            File.WriteAllBytes(s_profile, pkg.GetArray());
            System.Console.WriteLine("Saved " + s_profile);
        }

        /// <summary>A line typed in the chat box: "/..." runs there as a command, anything else is said aloud.</summary>
        private static void Say(string text)
        {
            if (text.StartsWith("/"))
            {
                Chat.instance.TryRunCommand(text.Substring(1));
                return;
            }
            Chat.instance.AddString(LocalPlayer.GetPlayerName() + ": " + text);
        }

        private static Vector2 ReadPoint(string[] words)
        {
            if (words.Length < 3)
            {
                throw new FormatException("Usage: " + words[0] + " <x> <y> (screen pixels from the lower left)");
            }
            return new Vector2(float.Parse(words[1], Inv), float.Parse(words[2], Inv));
        }

        /// <summary>Button 0 goes down at the pointer, the pointer moves to the point over four held frames, the button comes up there.</summary>
        private static void Drag(Vector2 to)
        {
            Vector2 from = Input.mousePosition;
            Input.SetMouseButton0(true);
            Frame();
            for (int i = 1; i <= 4; i++)
            {
                Input.MoveMouse(Vector2.Lerp(from, to, i / 4f));
                Frame();
            }
            Input.SetMouseButton0(false);
            Frame();
        }

        private static void Press(string[] words)
        {
            if (words.Length < 2)
            {
                System.Console.WriteLine("Usage: press <KeyCode>");
                return;
            }
            var key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
            Input.Press(key);
            Frame();
        }

        /// <summary>Runs frames for the given seconds of game time.</summary>
        public static void Wait(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        /// <summary>One frame: time, every live behaviour's Update (the local player's first), status effects.</summary>
        private static void Frame()
        {
            Time.Step(FrameTime);
            LocalPlayer.Update();
            foreach (var mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (mb == LocalPlayer)
                {
                    continue;
                }
                if (!s_updates.TryGetValue(mb.GetType(), out MethodInfo update))
                {
                    update = mb.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    s_updates[mb.GetType()] = update;
                }
                update?.Invoke(mb, null);
            }
            foreach (var c in Character.GetAllCharacters().ToArray())
            {
                c.GetSEMan().Update(FrameTime);
            }
            Input.EndFrame();
        }

        private static void RaiseSkill(string[] words)
        {
            if (words.Length < 3)
            {
                System.Console.WriteLine("Usage: raiseskill <skill> <amount>");
                return;
            }
            if (!TryParseSkill(words[1], out Skills.SkillType skill))
            {
                System.Console.WriteLine("No skill named '" + words[1] + "'.");
                return;
            }
            float amount = float.Parse(words[2], Inv);
            LocalPlayer.RaiseSkill(skill, amount);
            System.Console.WriteLine(skill + " is now " + LocalPlayer.GetSkills().GetSkillLevel(skill).ToString("0.##", Inv));
        }

        private static bool TryParseSkill(string text, out Skills.SkillType skill)
        {
            if (Enum.TryParse(text, true, out skill) && Enum.IsDefined(typeof(Skills.SkillType), skill))
            {
                return true;
            }
            // A custom skill goes by its identifier (its type is the identifier's hash) or by its number.
            var custom = (Skills.SkillType)(int.TryParse(text, out int number) ? number : Math.Abs(text.GetStableHashCode()));
            if (LocalPlayer.GetSkills().m_skills.Exists(d => d.m_skill == custom))
            {
                skill = custom;
                return true;
            }
            return false;
        }

        private static void Spawn(string[] words)
        {
            if (words.Length < 2)
            {
                System.Console.WriteLine("Usage: spawn <prefab> [count]");
                return;
            }
            string name = words[1];
            int count = words.Length > 2 ? int.Parse(words[2], Inv) : 1;
            if (Creatures.IsCreature(name))
            {
                for (int i = 0; i < count; i++)
                {
                    Vector3 at = LocalPlayer.transform.position + LocalPlayer.transform.forward * (2f + 3f * s_spawned++);
                    GameObject go = name == "Player"
                        ? Dress(SpawnPlayer("Player" + (s_spawned + 1), at, false)).gameObject
                        : Creatures.Spawn(name, at);
                    System.Console.WriteLine("Spawned " + go.name + " " + Vector3.Distance(at, LocalPlayer.transform.position).ToString("0.#", Inv) + " m away");
                }
                return;
            }
            GameObject prefab = ZNetScene.instance.GetPrefab(name);
            if (prefab == null)
            {
                System.Console.WriteLine("No prefab named '" + name + "'.");
                return;
            }
            if (prefab.GetComponent<ItemDrop>() != null)
            {
                LocalPlayer.GetInventory().AddItem(prefab, count);
                System.Console.WriteLine("Added " + count + " x " + name + " to the inventory.");
                return;
            }
            var piece = prefab.GetComponent<Piece>();
            if (piece != null)
            {
                Vector3 at = LocalPlayer.transform.position + new Vector3(0f, 0f, 2f);
                if (LocalPlayer.PlacePiece(piece, at, Quaternion.identity, false))
                {
                    System.Console.WriteLine("Placed " + name + ".");
                }
                return;
            }
            // Anything else is a world object: a tree, log, rock or pickable, in front of the player.
            Vector3 spot = LocalPlayer.transform.position + LocalPlayer.transform.forward * 2f;
            UnityEngine.Object.Instantiate(prefab, spot, Quaternion.identity);
            System.Console.WriteLine("Placed " + name + " 2 m away.");
        }

        /// <summary>The player strikes the nearest living creature (of that name) with the weapon in hand (its secondary attack: a spear is thrown); a shot's flight is shown.</summary>
        private static void Hit(string target, bool secondary = false)
        {
            if (Harvest(target))
            {
                return;
            }
            Character nearest = NearestCharacter(target);
            if (nearest == null)
            {
                System.Console.WriteLine("Nothing to hit.");
                return;
            }
            float before = nearest.GetHealth();
            var shots = new List<Projectile>(UnityEngine.Object.FindObjectsOfType<Projectile>());
            if (!LocalPlayer.StartAttack(nearest, secondary))
            {
                return;
            }
            foreach (var shot in UnityEngine.Object.FindObjectsOfType<Projectile>())
            {
                if (!shots.Contains(shot))
                {
                    System.Console.WriteLine("Shot at " + shot.GetVelocity().magnitude.ToString("0.##", Inv) + " m/s, drop "
                        + shot.m_gravity.ToString("0.##", Inv) + (shot.m_onlyStopOnTerrain ? ", piercing" : ""));
                }
            }
            System.Console.WriteLine("Hit " + nearest.name + " for " + (before - nearest.GetHealth()).ToString("0.##", Inv)
                + ": health " + nearest.GetHealth().ToString("0.##", Inv) + "/" + nearest.GetMaxHealth().ToString("0.##", Inv));
        }

        /// <summary>Another player arrives in bronze armour (helmet, chest, legs).</summary>
        private static Player Dress(Player player)
        {
            foreach (string piece in new[] { "HelmetBronze", "ArmorBronzeChest", "ArmorBronzeLegs" })
            {
                player.GetInventory().AddItem(ZNetScene.instance.GetPrefab(piece), 1);
                player.EquipItem(player.GetInventory().GetAllItems().Find(i => i.m_dropPrefab.name == piece));
            }
            return player;
        }

        /// <summary>The nearest living character other than the local player (of that name), or null.</summary>
        private static Character NearestCharacter(string target)
        {
            Character nearest = null;
            foreach (var c in Character.GetAllCharacters())
            {
                if (c == LocalPlayer || c.IsDead() || (target != null && !c.name.StartsWith(target, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                if (Closer(c, nearest))
                {
                    nearest = c;
                }
            }
            return nearest;
        }

        private static string Health(Character c)
        {
            return "health " + c.GetHealth().ToString("0.##", Inv) + "/" + c.GetMaxHealth().ToString("0.##", Inv);
        }

        /// <summary>The nearest creature (of that name) strikes the player once with its attack, as the game's monster attack does.</summary>
        private static void Struck(string target)
        {
            var attacker = NearestCharacter(target) as Humanoid;
            if (LocalPlayer.IsDead())
            {
                System.Console.WriteLine("You are dead.");
                return;
            }
            if (attacker == null)
            {
                System.Console.WriteLine("Nothing to strike you.");
                return;
            }
            var weapon = attacker.GetCurrentWeapon();
            var hit = new HitData
            {
                m_hitType = attacker is Player ? HitData.HitType.PlayerHit : HitData.HitType.EnemyHit,
                m_damage = weapon.GetDamage(weapon.m_quality, 1f),
                m_point = LocalPlayer.GetCenterPoint(),
                m_dir = (LocalPlayer.transform.position - attacker.transform.position).normalized,
                m_pushForce = 20f,
            };
            hit.SetAttacker(attacker);
            float theirs = attacker.GetHealth();
            LocalPlayer.Damage(hit);
            // What landed: the blow after the perks, the guard and the armour.
            System.Console.WriteLine(attacker.name + " struck you for " + hit.GetTotalDamage().ToString("0.##", Inv) + ": "
                + Health(LocalPlayer) + ", pushed with force " + hit.m_pushForce.ToString("0.##", Inv));
            if (attacker.GetHealth() < theirs)
            {
                System.Console.WriteLine(attacker.name + " took " + (theirs - attacker.GetHealth()).ToString("0.##", Inv) + " back: " + Health(attacker));
            }
        }

        /// <summary>The player lands from a fall of that many metres.</summary>
        private static void Fall(float metres)
        {
            float health = LocalPlayer.GetHealth();
            LocalPlayer.Land(metres);
            System.Console.WriteLine("Fell " + metres.ToString("0.##", Inv) + " m: took " + (health - LocalPlayer.GetHealth()).ToString("0.##", Inv) + ", " + Health(LocalPlayer));
        }

        private static void Jump()
        {
            float stamina = LocalPlayer.GetStamina();
            LocalPlayer.Jump();
            float spent = stamina - LocalPlayer.GetStamina();
            if (LocalPlayer.IsDead() || spent <= 0f && stamina < LocalPlayer.m_jumpStaminaUsage)
            {
                System.Console.WriteLine(LocalPlayer.IsDead() ? "You are dead." : "Too tired to jump.");
                return;
            }
            Vector3 jump = LocalPlayer.GetJumpVelocity();
            System.Console.WriteLine("Jumped: stamina -" + spent.ToString("0.##", Inv) + ", up " + jump.y.ToString("0.##", Inv)
                + " m/s, forward " + new Vector3(jump.x, 0f, jump.z).magnitude.ToString("0.##", Inv) + " m/s");
        }

        /// <summary>The player rolls back, away from what it faces.</summary>
        private static void Dodge()
        {
            float stamina = LocalPlayer.GetStamina();
            Vector3 at = LocalPlayer.transform.position;
            LocalPlayer.Dodge(-LocalPlayer.transform.forward);
            System.Console.WriteLine(Vector3.Distance(at, LocalPlayer.transform.position) == 0f ? "Too tired to dodge."
                : "Dodged back " + Vector3.Distance(at, LocalPlayer.transform.position).ToString("0.##", Inv) + " m: stamina -"
                    + (stamina - LocalPlayer.GetStamina()).ToString("0.##", Inv));
        }

        /// <summary>The player's own figures, as the game's HUD and inventory screen show them, and the wear of the gear worn.</summary>
        private static void ShowFigures()
        {
            Player p = LocalPlayer;
            Vector3 jump = p.GetJumpVelocity();
            System.Console.WriteLine("Health " + p.GetHealth().ToString("0.##", Inv) + "/" + p.GetMaxHealth().ToString("0.##", Inv)
                + ", stamina " + p.GetStamina().ToString("0.##", Inv) + "/" + p.GetMaxStamina().ToString("0.##", Inv)
                + ", eitr " + p.GetEitr().ToString("0.##", Inv) + "/" + p.GetMaxEitr().ToString("0.##", Inv)
                + ", armour " + p.GetBodyArmor().ToString("0.##", Inv)
                + ", carry " + p.GetInventory().GetTotalWeight().ToString("0.##", Inv) + "/" + p.GetMaxCarryWeight().ToString("0.##", Inv)
                + ", speed " + p.GetMoveSpeed().ToString("0.##", Inv) + " m/s, stealth " + p.GetStealthFactor().ToString("0.##", Inv)
                + ", noise " + p.GetNoiseRange().ToString("0.##", Inv) + " m, jump " + jump.y.ToString("0.##", Inv) + " up "
                + new Vector3(jump.x, 0f, jump.z).magnitude.ToString("0.##", Inv) + " forward");
            var worn = p.GetInventory().GetAllItems().FindAll(i => i.m_equipped && i.m_shared.m_useDurability).ConvertAll(i =>
                (i.m_dropPrefab != null ? i.m_dropPrefab.name : i.m_shared.m_name) + " " + i.m_durability.ToString("0.##", Inv) + "/" + i.GetMaxDurability().ToString("0.##", Inv));
            if (worn.Count > 0)
            {
                System.Console.WriteLine("Wear: " + string.Join(", ", worn));
            }
        }

        /// <summary>
        /// A tree, log or rock (of that name, or the nearest one the axe or pickaxe in hand works on) takes the swing;
        /// false when there is none, and the swing goes to a creature.
        /// </summary>
        private static bool Harvest(string target)
        {
            Skills.SkillType tool = LocalPlayer.GetCurrentWeapon().m_shared.m_skillType;
            MonoBehaviour nearest = null;
            foreach (var mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
            {
                bool wood = mb is TreeBase tree && tree.m_health > 0f || mb is TreeLog log && log.m_health > 0f;
                bool ore = mb is MineRock5 rock && rock.m_health > 0f;
                bool wanted = target != null ? mb.name.StartsWith(target, StringComparison.OrdinalIgnoreCase)
                    : (wood && tool == Skills.SkillType.Axes) || (ore && tool == Skills.SkillType.Pickaxes);
                if ((wood || ore) && wanted && Closer(mb, nearest))
                {
                    nearest = mb;
                }
            }
            if (nearest == null)
            {
                return false;
            }
            float before = HealthOf(nearest);
            if (LocalPlayer.Strike((IDestructible)nearest))
            {
                System.Console.WriteLine("Hit " + nearest.name + " for " + (before - HealthOf(nearest)).ToString("0.##", Inv)
                    + ": health " + Math.Max(0f, HealthOf(nearest)).ToString("0.##", Inv));
            }
            return true;
        }

        private static float HealthOf(MonoBehaviour thing)
        {
            return thing is TreeBase tree ? tree.m_health : thing is TreeLog log ? log.m_health : ((MineRock5)thing).m_health;
        }

        private static bool Closer(Component a, Component than)
        {
            return than == null || Vector3.Distance(a.transform.position, LocalPlayer.transform.position)
                < Vector3.Distance(than.transform.position, LocalPlayer.transform.position);
        }

        /// <summary>The game's interact key on the nearest pickable not yet picked or fermenter (of that name), and what it changed in the inventory.</summary>
        private static void Use(string target)
        {
            MonoBehaviour nearest = null;
            foreach (var mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
            {
                if ((mb is Fermenter || mb is Pickable pick && !pick.GetPicked())
                    && (target == null || mb.name.StartsWith(target, StringComparison.OrdinalIgnoreCase)) && Closer(mb, nearest))
                {
                    nearest = mb;
                }
            }
            if (nearest == null)
            {
                System.Console.WriteLine("Nothing to use nearby.");
                return;
            }
            var before = Counts();
            bool done = nearest is Pickable pickable ? pickable.Interact(LocalPlayer, false, false) : ((Fermenter)nearest).Interact(LocalPlayer, false, false);
            System.Console.WriteLine((done ? "Used " : "Could not use ") + nearest.name + ": " + Changes(before));
        }

        /// <summary>Eats or drinks an inventory item, as a click on it in the inventory does.</summary>
        private static void Eat(string[] words)
        {
            var item = FindItem(words);
            if (item == null)
            {
                return;
            }
            if (!LocalPlayer.ConsumeItem(LocalPlayer.GetInventory(), item))
            {
                System.Console.WriteLine(item.m_dropPrefab.name + " is not something to eat or drink.");
                return;
            }
            System.Console.WriteLine("Ate " + item.m_dropPrefab.name + ": health " + LocalPlayer.GetHealth().ToString("0.##", Inv) + "/" + LocalPlayer.GetMaxHealth().ToString("0.##", Inv)
                + ", stamina " + LocalPlayer.GetStamina().ToString("0.##", Inv) + "/" + LocalPlayer.GetMaxStamina().ToString("0.##", Inv));
        }

        /// <summary>
        /// Crafts one recipe as the crafting screen does: its station must be in reach of the player, and every resource
        /// in the inventory (else the craft button stays grey); then the screen's DoCrafting runs.
        /// </summary>
        private static void Craft(string[] words)
        {
            Recipe recipe = words.Length < 2 ? null : ObjectDB.instance.m_recipes.Find(r => r.m_item != null
                && string.Equals(r.m_item.gameObject.name, words[1], StringComparison.OrdinalIgnoreCase));
            if (recipe == null)
            {
                System.Console.WriteLine(words.Length < 2 ? "Usage: craft <item>" : "No recipe makes '" + words[1] + "'.");
                return;
            }
            string at = "by hand";
            if (recipe.m_craftingStation != null)
            {
                CraftingStation station = CraftingStation.HaveBuildStationInRange(recipe.m_craftingStation.m_name, LocalPlayer.transform.position);
                if (station == null)
                {
                    System.Console.WriteLine("No " + recipe.m_craftingStation.name + " in reach.");
                    return;
                }
                at = "at " + station.name + " " + Vector3.Distance(station.transform.position, LocalPlayer.transform.position).ToString("0.#", Inv) + " m away";
            }
            var missing = new List<string>();
            foreach (var req in recipe.m_resources)
            {
                if (req.m_resItem != null && LocalPlayer.GetInventory().CountItems(req.m_resItem.m_itemData.m_shared.m_name) < req.GetAmount(1))
                {
                    missing.Add(req.GetAmount(1) + " x " + req.m_resItem.gameObject.name);
                }
            }
            if (missing.Count > 0)
            {
                System.Console.WriteLine("Missing for " + recipe.m_item.gameObject.name + ": " + string.Join(", ", missing));
                return;
            }
            var before = Counts();
            InventoryGui.instance.m_craftRecipe = recipe;
            InventoryGui.instance.DoCrafting(LocalPlayer);
            System.Console.WriteLine("Crafted " + recipe.m_item.gameObject.name + " " + at + ": " + Changes(before));
        }

        /// <summary>The player walks up to the nearest hungry tameable creature (of that name) and drops it one of an inventory food, which it eats.</summary>
        private static void Feed(string[] words)
        {
            var item = FindItem(words);
            if (item == null)
            {
                return;
            }
            Tameable nearest = null;
            foreach (var t in UnityEngine.Object.FindObjectsOfType<Tameable>())
            {
                if (!t.GetComponent<Character>().IsDead() && t.IsHungry() && (words.Length < 3 || t.name.StartsWith(words[2], StringComparison.OrdinalIgnoreCase)) && Closer(t, nearest))
                {
                    nearest = t;
                }
            }
            if (nearest == null || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable)
            {
                System.Console.WriteLine(nearest == null ? "No hungry creature to feed nearby." : nearest.name + " does not eat " + item.m_dropPrefab.name + ".");
                return;
            }
            LocalPlayer.transform.position = nearest.transform.position - LocalPlayer.transform.forward;
            LocalPlayer.GetInventory().RemoveOneItem(item);
            nearest.OnConsumedItem(item.m_dropPrefab.GetComponent<ItemDrop>());
            System.Console.WriteLine(nearest.name + " eats " + item.m_dropPrefab.name + ".");
        }

        /// <summary>The player goes that many metres ahead (back when negative); one frame runs, in which land never visited is made.</summary>
        private static void Walk(float metres)
        {
            LocalPlayer.transform.position += LocalPlayer.transform.forward * metres;
            Frame();
            Vector3 p = LocalPlayer.transform.position;
            System.Console.WriteLine("Walked " + metres.ToString("0.#", Inv) + " m: at " + p.x.ToString("0.#", Inv) + ", " + p.z.ToString("0.#", Inv));
        }

        /// <summary>The inventory item named by the line's second word, or null with a line saying why.</summary>
        private static ItemDrop.ItemData FindItem(string[] words)
        {
            var item = words.Length < 2 ? null : ItemNamed(LocalPlayer.GetInventory(), words[1]);
            if (item == null)
            {
                System.Console.WriteLine(words.Length < 2 ? "Usage: " + words[0] + " <item>" : "No '" + words[1] + "' in the inventory.");
            }
            return item;
        }

        private static Dictionary<string, int> Counts()
        {
            var counts = new Dictionary<string, int>();
            foreach (var i in LocalPlayer.GetInventory().GetAllItems())
            {
                string name = i.m_dropPrefab != null ? i.m_dropPrefab.name : i.m_shared.m_name;
                counts.TryGetValue(name, out int n);
                counts[name] = n + i.m_stack;
            }
            return counts;
        }

        /// <summary>What the inventory gained and lost since the counts were taken, e.g. "+6 MeadTasty, -1 MeadBaseTasty".</summary>
        private static string Changes(Dictionary<string, int> before)
        {
            var after = Counts();
            var names = new List<string>(after.Keys);
            names.AddRange(new List<string>(before.Keys).FindAll(n => !after.ContainsKey(n)));
            var parts = new List<string>();
            foreach (string name in names)
            {
                after.TryGetValue(name, out int now);
                before.TryGetValue(name, out int was);
                if (now != was)
                {
                    parts.Add((now > was ? "+" : "") + (now - was) + " " + name);
                }
            }
            return parts.Count == 0 ? "nothing changed" : string.Join(", ", parts);
        }

        /// <summary>Prints the custom UI as the screen shows it: each visible element under the GUI root, indented under its
        /// parent, with its text, whether its button is on, and for what takes clicks its centre on the screen (pixels from the
        /// lower left) and its size there.</summary>
        private static void PrintScreen()
        {
            var lines = new List<string>();
            foreach (Transform child in GUIManager.CustomGUIFront.transform)
            {
                Describe(child, 0, lines);
            }
            System.Console.WriteLine(lines.Count == 0 ? "Nothing on the screen." : string.Join(Environment.NewLine, lines));
        }

        /// <summary>Adds the element's line and its children's: an element is seen when it draws (an enabled graphic) where no
        /// mask clips it, and a holder when something in it is seen.</summary>
        private static void Describe(Transform t, int depth, List<string> lines)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            int at = lines.Count;
            foreach (Transform child in t)
            {
                Describe(child, depth + 1, lines);
            }
            var graphic = t.GetComponent<Graphic>();
            if (at == lines.Count && !(graphic != null && graphic.enabled && OnScreen(t)))
            {
                return;
            }
            string line = new string(' ', 2 * depth) + t.name;
            var button = t.GetComponent<Button>();
            if (button != null)
            {
                line += button.interactable ? " [button on]" : " [button off]";
            }
            if (Array.Exists(t.GetComponents<IPointerClickHandler>(), h => !(h is Button)))
            {
                line += " [takes clicks]";
            }
            if (t.GetComponent<IPointerClickHandler>() != null)
            {
                var rt = (RectTransform)t;
                Rect r = rt.rect;
                Vector2 centre = Centre(rt);
                float w = Vector3.Distance(ToScreen(rt, new Vector2(r.x, 0f)), ToScreen(rt, new Vector2(r.x + r.width, 0f)));
                float h = Vector3.Distance(ToScreen(rt, new Vector2(0f, r.y)), ToScreen(rt, new Vector2(0f, r.y + r.height)));
                line += " @" + centre.x.ToString("0", Inv) + "," + centre.y.ToString("0", Inv) + " " + w.ToString("0", Inv) + "x" + h.ToString("0", Inv);
            }
            var text = t.GetComponent<Text>();
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
            {
                line += " \"" + (text.supportRichText ? Regex.Replace(text.text, "</?(b|i|color|size)(=[^>]*)?>", "") : text.text).Replace("\n", " / ") + "\"";
            }
            lines.Insert(at, line);
        }

        /// <summary>Active, and its centre inside every masking rectangle above it (a mask clips what lies outside it).</summary>
        private static bool OnScreen(Transform t)
        {
            if (!t.gameObject.activeInHierarchy || !(t is RectTransform rt))
            {
                return false;
            }
            return Unmasked(t, Centre(rt));
        }

        private static bool Unmasked(Transform t, Vector2 point)
        {
            for (Transform up = t.parent; up is RectTransform mask; up = up.parent)
            {
                if (mask.GetComponent<RectMask2D>() != null && !RectTransformUtility.RectangleContainsScreenPoint(mask, point, null))
                {
                    return false;
                }
            }
            return true;
        }

        private static Vector2 Centre(RectTransform rt)
        {
            Rect r = rt.rect;
            return ToScreen(rt, new Vector2(r.x + r.width / 2f, r.y + r.height / 2f));
        }

        /// <summary>A point in the rectangle's own space (its pivot at 0) on the screen: scaled, turned and placed in each
        /// parent's rectangle in turn, up to a root that fills the screen.</summary>
        private static Vector2 ToScreen(RectTransform rt, Vector2 local)
        {
            Vector3 d = rt.localRotation * new Vector3(local.x * rt.localScale.x, local.y * rt.localScale.y, 0f);
            if (!(rt.parent is RectTransform parent))
            {
                return Vector2.Scale(rt.pivot, new Vector2(Screen.width, Screen.height)) + new Vector2(d.x, d.y);
            }
            Rect pr = parent.rect;
            Vector2 anchor = rt.anchorMin + Vector2.Scale(rt.anchorMax - rt.anchorMin, rt.pivot);
            return ToScreen(parent, new Vector2(pr.x + pr.width * anchor.x, pr.y + pr.height * anchor.y) + rt.anchoredPosition + new Vector2(d.x, d.y));
        }

        /// <summary>Clicks an element on the screen with a mouse button, as the event system does: the first object up from it
        /// that takes clicks gets the click in all its handlers (a button answers the left one while on).</summary>
        private static void Click(string[] words, PointerEventData.InputButton mouseButton)
        {
            Transform at = GUIManager.CustomGUIFront.transform;
            float x = 0f, y = 0f;
            bool atPoint = words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, Inv, out x)
                && float.TryParse(words[2], NumberStyles.Float, Inv, out y);
            if (atPoint)
            {
                at = HitAt(at, new Vector2(x, y));
            }
            else
            {
                for (int i = 1; i < words.Length && at != null; i++)
                {
                    at = FindElement(at, words[i]);
                }
            }
            if (words.Length < 2 || at == null || (!atPoint && !OnScreen(at)))
            {
                System.Console.WriteLine(words.Length < 2 ? "Usage: " + words[0] + " <element> [element under it ...] or " + words[0] + " <x> <y>"
                    : "No '" + string.Join(" ", words, 1, words.Length - 1) + "' on the screen.");
                return;
            }
            while (at != null && at.GetComponent<IPointerClickHandler>() == null)
            {
                at = at.parent;
            }
            if (at == null)
            {
                System.Console.WriteLine("Nothing there takes clicks.");
                return;
            }
            foreach (var handler in at.GetComponents<IPointerClickHandler>())
            {
                handler.OnPointerClick(new PointerEventData { button = mouseButton });
            }
        }

        /// <summary>The topmost element under the screen point that catches the pointer (an enabled graphic with raycastTarget,
        /// inside its masks); later children are drawn over earlier ones.</summary>
        private static Transform HitAt(Transform t, Vector2 point)
        {
            Transform hit = null;
            var graphic = t.GetComponent<Graphic>();
            if (t.gameObject.activeInHierarchy && graphic != null && graphic.enabled && graphic.raycastTarget
                && RectTransformUtility.RectangleContainsScreenPoint(t as RectTransform, point, null) && Unmasked(t, point))
            {
                hit = t;
            }
            foreach (Transform child in t)
            {
                hit = HitAt(child, point) ?? hit;
            }
            return hit;
        }

        /// <summary>The element of that name under the given one, nearest first (breadth before depth).</summary>
        private static Transform FindElement(Transform from, string name)
        {
            var queue = new Queue<Transform>();
            queue.Enqueue(from);
            while (queue.Count > 0)
            {
                foreach (Transform child in queue.Dequeue())
                {
                    if (child.name == name && child.gameObject.activeInHierarchy)
                    {
                        return child;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>Runs a line on another player's own client: that player is the local one, with its own character and
        /// perks, for the line; then the first player is local again.</summary>
        private static void As(string[] words, string rest)
        {
            Player other = words.Length < 3 ? null : Player.GetAllPlayers().Find(p => p != LocalPlayer
                && string.Equals(p.name, words[1], StringComparison.OrdinalIgnoreCase));
            if (other == null || words[2].ToLowerInvariant() == "quit" || words[2].ToLowerInvariant() == "as")
            {
                System.Console.WriteLine(words.Length < 3 || other != null ? "Usage: as <player> <line>" : "No other player named '" + words[1] + "'.");
                return;
            }
            // What that client prints is shown after the line, each line marked with the player's name.
            TextWriter output = System.Console.Out, errors = System.Console.Error, theirs = new StringWriter();
            Player first = LocalPlayer;
            System.Console.SetOut(theirs);
            System.Console.SetError(theirs);
            try
            {
                Become(other);
                Run(rest.Substring(words[1].Length));
            }
            finally
            {
                System.Console.SetOut(output);
                System.Console.SetError(errors);
                foreach (string said in theirs.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    System.Console.WriteLine(other.name + "> " + said);
                }
                Become(first);
            }
        }

        /// <summary>The local character is saved, as its client saves it, and the other one loaded as the local player;
        /// a character new to this is saved once first, while not the local one (so with no perks yet).</summary>
        private static void Become(Player player)
        {
            s_characters[LocalPlayer] = SaveOf(LocalPlayer);
            if (!s_characters.ContainsKey(player))
            {
                s_characters[player] = SaveOf(player);
            }
            Player.m_localPlayer = player;
            player.Load(new ZPackage(s_characters[player]));
        }

        private static byte[] SaveOf(Player player)
        {
            var pkg = new ZPackage();
            player.Save(pkg);
            return pkg.GetArray();
        }

        /// <summary>Joins the server started on that data folder: Jotunn's sync gives this client the server's synced settings.</summary>
        private static void Join(string[] words)
        {
            string config = words.Length < 2 ? null : Path.Combine(words[1], "config");
            if (config == null || !Directory.Exists(config))
            {
                System.Console.WriteLine(words.Length < 2 ? "Usage: join <data folder of a server>" : "No server has run on '" + words[1] + "'.");
                return;
            }
            ZNet.instance.m_isServer = false;
            int synced = SynchronizationManager.ApplyServerConfig(Path.GetFullPath(config));
            System.Console.WriteLine("Joined the server on " + words[1] + ": " + synced + " setting(s) synced.");
        }
    }
}
