// The host program: plays the game's part for the plug-in, one typed line at a time (see README).
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        /// <summary>Starts the game in the data folder (first argument, default ./gamedata) and runs stdin's lines.</summary>
        public static int Main(string[] args)
        {
            string data = args.Length > 0 ? args[0] : Path.Combine(Environment.CurrentDirectory, "gamedata");
            Game.Start(data);
            string line;
            while ((line = System.Console.ReadLine()) != null)
            {
                if (!Game.Run(line))
                {
                    return 0;
                }
            }
            Game.Quit();
            return 0;
        }
    }
}
