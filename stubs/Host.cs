// Stand-in for GTA IV and its .NET ScriptHook: the ScriptHook's own part. It creates scripts and runs
// them on a game clock; what the game would decide is state that the host side (example, tests) sets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace GTA
{
    public static class Host
    {
        public const int FrameMs = 25;
        private const int MaxWaitInOneEvent = 10 * 60 * 1000;

        private static readonly List<Script> scripts = new List<Script>();
        private static readonly List<KeyValuePair<int, Action>> scheduled = new List<KeyValuePair<int, Action>>();
        private static int waitedInEvent;

        internal static readonly List<Timer> Timers = new List<Timer>();
        internal static readonly HashSet<Keys> HeldKeys = new HashSet<Keys>();

        /// <summary>Game time in milliseconds.</summary>
        public static int Now { get; private set; }
        /// <summary>Every text shown by Game.DisplayText, in order.</summary>
        public static List<string> Texts { get; } = new List<string>();
        /// <summary>What the last frame drew.</summary>
        public static Graphics LastFrame { get; private set; } = new Graphics();
        /// <summary>Exceptions thrown by script events; the ScriptHook logs them and goes on.</summary>
        public static List<Exception> Errors { get; } = new List<Exception>();

        /// <summary>A fresh, quiet world with the player's ped standing at the origin.</summary>
        public static void Reset()
        {
            scripts.Clear(); scheduled.Clear(); Timers.Clear(); HeldKeys.Clear();
            Texts.Clear(); Errors.Clear(); LastFrame = new Graphics();
            Now = 0;
            World.Reset();
            Game.Reset();
            GTA.Native.Function.Reset();
            Game.LocalPlayer = new Player(new Ped(new Model(0), Vector3.Zero));
        }

        /// <summary>Creates the script as the ScriptHook does when it loads it.</summary>
        public static Script Start(Type scriptType)
        {
            try
            {
                var script = (Script)Activator.CreateInstance(scriptType);
                script.NextTick = Now + script.Interval;
                scripts.Add(script);
                return script;
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>Lets game time pass: ticks, timers and drawing, frame by frame.</summary>
        public static void Run(int ms)
        {
            for (int end = Now + ms; Now < end;)
            {
                Pass(FrameMs);
                foreach (Script script in scripts.ToList())
                {
                    if (Now >= script.NextTick)
                    {
                        script.NextTick = Now + script.Interval;
                        Raise(script.RaiseTick);
                    }
                }
                foreach (Timer timer in Timers.ToList())
                {
                    Raise(timer.RunIfDue);
                }
                var frame = new Graphics();
                foreach (Script script in scripts.ToList())
                {
                    Raise(() => script.RaiseDrawing(frame));
                }
                LastFrame = frame;
            }
        }

        /// <summary>The game's own doing, after that much game time.</summary>
        public static void After(int ms, Action action)
        {
            scheduled.Add(new KeyValuePair<int, Action>(Now + ms, action));
        }

        public static void KeyDown(Keys key)
        {
            HeldKeys.Add(key);
            foreach (Script script in scripts.ToList()) Raise(() => script.RaiseKey(true, key));
        }

        public static void KeyUp(Keys key)
        {
            HeldKeys.Remove(key);
            foreach (Script script in scripts.ToList()) Raise(() => script.RaiseKey(false, key));
        }

        public static void Press(Keys key)
        {
            KeyDown(key);
            KeyUp(key);
        }

        /// <summary>Runs a console command line; false when no script bound it.</summary>
        public static bool Command(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return false;
            var parameters = new ParameterCollection(words.Skip(1));
            bool found = false;
            foreach (Script script in scripts.ToList())
            {
                ConsoleCommandDelegate handler;
                if (script.Commands.TryGetValue(words[0].ToLowerInvariant(), out handler))
                {
                    found = true;
                    Raise(() => handler(parameters));
                }
            }
            return found;
        }

        /// <summary>Game.WaitInCurrentScript: game time passes, the script's own events don't run.</summary>
        internal static void Wait(int ms)
        {
            waitedInEvent += Math.Max(ms, 1);
            if (waitedInEvent > MaxWaitInOneEvent)
            {
                throw new TimeoutException("A script waited over " + MaxWaitInOneEvent / 60000 + " minutes of game time in one event");
            }
            Pass(Math.Max(ms, 1));
        }

        private static void Pass(int ms)
        {
            Now += ms;
            foreach (var due in scheduled.Where(s => s.Key <= Now).ToList())
            {
                scheduled.Remove(due);
                due.Value();
            }
        }

        private static void Raise(Action scriptEvent)
        {
            waitedInEvent = 0;
            try
            {
                scriptEvent();
            }
            catch (Exception e)
            {
                Errors.Add(e);
                Game.Console.Print(e.ToString());
            }
        }
    }
}
