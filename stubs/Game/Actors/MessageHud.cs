// Stand-in for the game's MessageHud: on-screen messages, printed to standard output.
using UnityEngine;

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft,
        Center
    }

    public static MessageHud instance;

    private void Awake()
    {
        instance = this;
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        System.Console.WriteLine("[" + type + "] " + text + (amount > 0 ? " x" + amount : ""));
    }
}
