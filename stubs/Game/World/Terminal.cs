// Stand-in for the game's text consoles: Terminal (+ConsoleCommand), the Console and the Chat box.
using System;
using System.Runtime.CompilerServices;
using Jotunn.Managers;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    public class ConsoleCommand
    {
        public string Command;

        public ConsoleCommand(string command)
        {
            Command = command;
        }
    }

    // Runs one console line: the first word names a registered command, the rest are its arguments.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false)
    {
        string[] words = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        Jotunn.Entities.ConsoleCommand command = CommandManager.Instance.FindCommand(words[0]);
        if (command == null)
        {
            if (!silentFail)
            {
                AddString("Unknown command " + words[0]);
            }
            return;
        }
        if (!skipAllowedCheck && !isAllowedCommand(new ConsoleCommand(words[0])))
        {
            AddString("Command " + words[0] + " is not allowed here");
            return;
        }
        string[] args = new string[words.Length - 1];
        Array.Copy(words, 1, args, 0, args.Length);
        command.Run(args);
    }

    // The console allows every command; the chat box narrows this.
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual bool isAllowedCommand(ConsoleCommand cmd)
    {
        return true;
    }

    public void AddString(string text)
    {
        System.Console.WriteLine(text);
    }
}

public class Console : Terminal
{
    public static Console instance;

    public static bool IsVisible()
    {
        return false;
    }

    public void Print(string text)
    {
        AddString(text);
    }
}

public class Chat : Terminal
{
    public static Chat instance;

    public bool HasFocus()
    {
        return false;
    }

    // The chat box runs no console command by itself.
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override bool isAllowedCommand(Terminal.ConsoleCommand cmd)
    {
        return false;
    }
}
