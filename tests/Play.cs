using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Native;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArrestWarrant.Tests
{
    /// <summary>A game session in a folder of its own: a fresh, quiet world and the mod's scripts/ files.</summary>
    public class Play
    {
        public const string Ini = "scripts/ArrestWarrant.ini", Dat = "scripts/ArrestWarrant.dat";
        public static readonly int Dark = System.Drawing.Color.FromArgb(30, 30, 30).ToArgb(), White = System.Drawing.Color.White.ToArgb();

        public readonly Ped Me;

        public Play(string ini = "", params int[] crimes)
        {
            string folder = Path.Combine(Path.GetTempPath(), "ArrestWarrant-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "scripts"));
            // The current directory is process-wide and each session points it at its own temp
            // folder, so tests cannot run in parallel; the assembly attribute above turns that
            // off.
            Directory.SetCurrentDirectory(folder);
            File.WriteAllText(Ini, ini);
            // The .dat file is written only when counts are given: two "#" lines, then one count
            // per star level, 1-star first.
            if (crimes.Length > 0) File.WriteAllLines(Dat, new[] { "#", "#" }.Concat(crimes.Select(c => c.ToString())));
            Host.Reset();
            Me = Game.LocalPlayer.Character;
            Model.WeaponModels[Weapon.Handgun_Glock] = new Model(3) { Dimensions = new Vector3(0.2f, 0.05f, 0.15f) };
        }

        /// <summary>The ScriptHook loads the mod: its settings are read afresh, then Main is created.</summary>
        public void Start()
        {
            // Main.INI is static, so it is rebuilt here from the file this session wrote, not kept
            // from an earlier test.
            Main.INI = new Settings();
            Host.Start(typeof(Main));
        }

        public void Wait(double seconds)
        {
            Host.Run((int)(seconds * 1000));
            // Any error a script raised during the wait fails the test here.
            Assert.Empty(Host.Errors);
        }

        /// <summary>
        /// Replaces any earlier answer for that native, and returns the same value whatever the
        /// arguments.
        /// </summary>
        public static void Answer(string native, object value) { Function.Answers[native] = args => value; }

        /// <summary>The game's line of sight: cops and the player see each other, or not.</summary>
        public static void SeeEachOther(bool see = true) { Answer("HAS_CHAR_SPOTTED_CHAR_IN_FRONT", see); }

        public Ped Cop(float x, float y)
        {
            Ped cop = World.CreatePed(new Model(1), new Vector3(x, y, 0));
            cop.PedType = PedType.Cop;
            return cop;
        }

        /// <summary>A cop at (x, y), and the player holding that weapon, see each other.</summary>
        public Ped CopSeesMeHolding(Weapon weapon, float x, float y)
        {
            Hold(weapon);
            SeeEachOther();
            return Cop(x, y);
        }

        public Cop Tracked(Ped cop) { return Main.CopMgr.GetCopFromPed(cop); }

        public Vehicle Car() { return new Vehicle(new Model(2), new Vector3(-3, 0, 0)) { Name = "SULTAN" }; }

        /// <summary>The player sits in a car of his own.</summary>
        public Vehicle InACar()
        {
            Vehicle car = Car();
            Me.SetVehicle(car);
            return car;
        }

        /// <summary>The game reports the player running a red light for that much game time from now.</summary>
        public static void RunsALightFor(int ms)
        {
            int until = Host.Now + ms;
            // The cut-off is fixed when this is called: at Now=2000 with ms=1500 the native
            // returns 0 until 3500, then -1.
            Function.Answers["GET_TIME_SINCE_PLAYER_RAN_LIGHT"] = args => Host.Now < until ? 0 : -1;
        }

        public void Hold(Weapon weapon)
        {
            Me.Weapons[weapon].Ammo = 30;
            Me.Weapons[weapon].Select();
        }

        /// <summary>The player gets into a car (a tick while getting in), then sits in it.</summary>
        public void GetInto(Vehicle car)
        {
            // The player is getting in for one second of play before he is seated, so that state
            // is seen before he sits.
            Me.CurrentVehicle = car;
            Me.isGettingIntoAVehicle = true;
            Wait(1);
            Me.isGettingIntoAVehicle = false;
            Me.SetVehicle(car);
        }

        public static void ToggleMod()
        {
            // NumPad5 alone opens the bribe menu, so Next is held around it and released
            // afterwards; later NumPad5 presses are then read on their own.
            Host.KeyDown(Keys.Next);
            Host.Press(Keys.NumPad5);
            Host.KeyUp(Keys.Next);
        }

        public static int[] Stars(string texture = "StarIcon.png")
        {
            // Only items drawn in the last frame count, in drawn order, as ARGB ints to compare
            // with Dark, White or Repeat.
            return Host.LastFrame.Items.Where(i => i.Texture != null && i.Texture.Name == texture).Select(i => i.Color.ToArgb()).ToArray();
        }

        public static int[] Repeat(int colour, int count) { return Enumerable.Repeat(colour, count).ToArray(); }
    }
}
