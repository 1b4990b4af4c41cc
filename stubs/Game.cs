// Stand-in for GTA IV and its .NET ScriptHook: the game's state as scripts see it.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GTA
{
    /// <summary>
    /// Game state is kept as plain in-memory values that scripts read and the host side sets.
    /// DisplayText only records the text in Host.Texts and ignores its duration, unlike the game,
    /// which shows it on screen for that time.
    /// </summary>
    public enum IntegerStatistic { TimesDied = 1, TimesBeenArrested = 2, IslandsUnlocked = 3 }

    public enum GameKey { Aim }

    public class NonExistingObjectException : Exception { }

    public class GameConsole
    {
        public List<string> Lines { get; } = new List<string>();
        public void Print(string text) { Lines.Add(text); }
    }

    public static class Game
    {
        public static Player LocalPlayer { get; internal set; }
        public static GameConsole Console { get; private set; } = new GameConsole();
        public static Size Resolution { get; set; }
        /// <summary>Statistics by number; a missing one reads 0.</summary>
        public static Dictionary<IntegerStatistic, int> Statistics { get; } = new Dictionary<IntegerStatistic, int>();
        public static HashSet<GameKey> PressedGameKeys { get; } = new HashSet<GameKey>();

        internal static void Reset()
        {
            Console = new GameConsole();
            Resolution = new Size(1280, 720);
            Statistics.Clear();
            PressedGameKeys.Clear();
        }

        public static bool Exists(HandleObject thing) { return thing != null && thing.Exists(); }

        public static void DisplayText(string text) { DisplayText(text, 2000); }
        public static void DisplayText(string text, int ms) { Host.Texts.Add(text); }

        public static int GetIntegerStatistic(IntegerStatistic statistic)
        {
            int value;
            return Statistics.TryGetValue(statistic, out value) ? value : 0;
        }

        public static bool isGameKeyPressed(GameKey key) { return PressedGameKeys.Contains(key); }

        public static void WaitInCurrentScript(int ms) { Host.Wait(ms); }
    }
}
