using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Seldenor.Tests.Panel
{
    /// <summary>The panel's object tree read as the screen: finding, clicking and reading its parts.</summary>
    internal static class PanelScreen
    {
        internal static Transform Root =>
            Find(GUIManager.CustomGUIFront.transform, "SeldenorPanel");

        /// <summary>Walks down by name: each name is searched for (depth first) under the previous match.</summary>
        internal static Transform Find(Transform from, params string[] names)
        {
            Transform at = from;
            foreach (string name in names)
            {
                at = Search(at, name);
                Assert.True(at != null, "no '" + name + "' on the panel");
            }
            return at;
        }

        internal static Transform TryFind(Transform from, string name) => Search(from, name);

        private static Transform Search(Transform from, string name)
        {
            for (int i = 0; i < from.childCount; i++)
            {
                Transform child = from.GetChild(i);
                if (child.name == name) return child;
            }
            for (int i = 0; i < from.childCount; i++)
            {
                Transform found = Search(from.GetChild(i), name);
                if (found != null) return found;
            }
            return null;
        }

        internal static void Click(params string[] path) =>
            Find(Root, path).GetComponent<Button>().onClick.Invoke();

        internal static void RightClick(params string[] path)
        {
            foreach (var handler in Find(Root, path).GetComponents<IPointerClickHandler>())
                handler.OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Right });
        }

        internal static string Text(params string[] path) => Find(Root, path).GetComponent<Text>().text;

        internal static List<string> ChildNames(params string[] path)
        {
            var names = new List<string>();
            Transform t = Find(Root, path);
            for (int i = 0; i < t.childCount; i++) names.Add(t.GetChild(i).name);
            return names;
        }

        /// <summary>Opens the panel with the key, from whatever state an earlier test left.</summary>
        internal static void Open()
        {
            if (Seldenor.UI.PerkPanel.IsOpen) TheGame.Run("press Escape");
            TheGame.Run("press P");
            Assert.True(Seldenor.UI.PerkPanel.IsOpen);
        }
    }
}
