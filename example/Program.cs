// The host's part: sets up the stand-in's world, creates ArrestWarrant.Main as the ScriptHook would,
// then reads keys, console commands and "wait N" from standard input and prints what the game shows.
// The game's own doings (where the player is, what he holds, what the game answers) are set by the
// lines listed in README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Native;

static class Program
{
    /// <summary>
    /// me is read after Host.Reset and keeps that player ped. driver stays null until the "driver"
    /// command creates one. car is the one vehicle that "car", "driver" and "out" act on.
    /// </summary>
    static Ped me, driver;
    static Vehicle car;
    /// <summary>
    /// textsShown is how many entries of Host.Texts have already been printed. second is the whole
    /// game second at which blips and the player line were last checked.
    /// </summary>
    static int textsShown, second;
    /// <summary>
    /// Starts as "nothing", the same string Describe returns for an empty frame, so an empty first
    /// frame prints no draw line.
    /// </summary>
    static string lastDrawn = "nothing";
    /// <summary>
    /// Holds the last printed line for each blip, for the player ped, and for each native-name
    /// suffix, so that Changed can hold back repeats.
    /// </summary>
    static readonly Dictionary<object, string> shown = new Dictionary<object, string>();

    static void Main()
    {
        // Makes sure the scripts folder exists; CreateDirectory does nothing when it is already
        // there.
        Directory.CreateDirectory("scripts");
        // Must come before reading the player: Reset replaces Game.LocalPlayer, so a ped read
        // earlier would no longer be the player.
        Host.Reset();
        me = Game.LocalPlayer.Character;
        Game.LocalPlayer.Money = 5000;
        // Places the cop at (3, 4, 0), which is 5 m from the player at the origin.
        Ped cop = World.CreatePed(new Model(1), new Vector3(3, 4, 0));
        cop.PedType = PedType.Cop;
        // Puts the car 3 m along -X from the player, with its engine already running.
        car = new Vehicle(new Model(2), new Vector3(-3, 0, 0)) { Name = "SULTAN", EngineRunning = true };
        // Gives four weapons their own model with a size; any other weapon gets no entry here.
        Model.WeaponModels[Weapon.Handgun_Glock] = new Model(3) { Dimensions = new Vector3(0.2f, 0.05f, 0.15f) };
        Model.WeaponModels[Weapon.Shotgun_Basic] = new Model(4) { Dimensions = new Vector3(1.0f, 0.1f, 0.3f) };
        Model.WeaponModels[Weapon.Rifle_AK47] = new Model(5) { Dimensions = new Vector3(1.0f, 0.15f, 0.3f) };
        Model.WeaponModels[Weapon.Handgun_DesertEagle] = new Model(6) { Dimensions = new Vector3(0.27f, 0.05f, 0.15f) };
        // The script's constructor runs inside Start. Its first tick comes only once its Interval
        // of game time has passed.
        Host.Start(typeof(ArrestWarrant.Main));
        // Prints whatever the constructor produced, before any frame has run.
        Report();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Empty entries are dropped, so " wait   2 " gives ["wait", "2"]. A blank line is
            // skipped without running a frame.
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            Console.WriteLine("> " + string.Join(" ", words));
            try
            {
                // Runs frames of Host.FrameMs until N seconds are covered. For example, "wait 2"
                // runs 80 frames (0, 25, … 1975 ms) and "wait 0.1" runs 4. The continue skips the
                // extra frame at the end of the loop body.
                if (words[0] == "wait" && words.Length == 2)
                {
                    for (int ms = 0; ms < Number(words[1]) * 1000; ms += Host.FrameMs) Frame();
                    continue;
                }
                // Do is tried first, so a word that is both a key name and a console command is
                // taken as a key press.
                if (!Do(words) && !Host.Command(string.Join(" ", words))) Console.WriteLine("unknown key or command");
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                // Number and Enum.Parse failures end here with the same message as an unknown
                // command, so bad input does not stop the loop.
                Console.WriteLine("unknown key or command");
            }
            // Every line, understood or not, advances game time by one frame, so the script gets
            // to tick after each key or command.
            Frame();
        }
    }

    /// <summary>
    /// Returns true only when the words match one of its forms by both keyword and word count. For
    /// example, "speed" with no value falls through to Host.Command.
    /// </summary>
    static bool Do(string[] w)
    {
        Keys key;
        // A single key name means a press: KeyDown and KeyUp at the same instant, with no game
        // time between them.
        if (w.Length == 1 && ParseKey(w[0], out key)) Host.Press(key);
        else if (w.Length == 2 && w[0] == "down" && ParseKey(w[1], out key)) Host.KeyDown(key);
        else if (w.Length == 2 && w[0] == "up" && ParseKey(w[1], out key)) Host.KeyUp(key);
        else if (w.Length == 4 && w[0] == "street") World.Streets.Add(new Vector3(Number(w[1]), Number(w[2]), Number(w[3])));
        else if (w.Length == 4 && w[0] == "at") me.Position = new Vector3(Number(w[1]), Number(w[2]), Number(w[3]));
        else if (w.Length == 2 && w[0] == "speed")
        {
            // In a vehicle this sets the vehicle's speed. On foot it sets a velocity along +Y, so
            // "speed 5" gives (0, 5, 0).
            if (me.CurrentVehicle != null) me.CurrentVehicle.Speed = Number(w[1]);
            else me.Velocity = new Vector3(0, Number(w[1]), 0);
        }
        else if (w.Length == 2 && w[0] == "weapon")
        {
            // Enum.Parse ignores case here, so "weapon handgun_glock" works.
            var weapon = me.Weapons[(Weapon)Enum.Parse(typeof(Weapon), w[1], true)];
            // Keeps a larger ammo count if the weapon already has one, but guarantees at least 30.
            weapon.Ammo = Math.Max(weapon.Ammo, 30);
            weapon.Select();
        }
        else if (w.Length == 1 && w[0] == "car")
        {
            // CurrentVehicle is set while isGettingIntoAVehicle stays true for 1000 ms (40 frames,
            // each reported), so ticks see the player entering. Any driver is then taken out
            // before the player is seated.
            me.CurrentVehicle = car;
            me.isGettingIntoAVehicle = true;
            for (int ms = 0; ms < 1000; ms += Host.FrameMs) Frame();
            me.isGettingIntoAVehicle = false;
            if (driver != null) driver.SetVehicle(null);
            me.SetVehicle(car);
        }
        else if (w.Length == 1 && w[0] == "driver")
        {
            // Each "driver" creates a new ped at the car and overwrites the reference; "driver
            // gone" deletes only the latest one.
            driver = World.CreatePed(new Model(7), car.Position);
            driver.SetVehicle(car);
        }
        else if (w.Length == 2 && w[0] == "driver" && w[1] == "gone" && driver != null) driver.Delete();
        else if (w.Length == 1 && w[0] == "out")
        {
            // Stops the car before the player leaves it, so it is not left moving.
            car.Speed = 0;
            me.SetVehicle(null);
        }
        else if (w.Length == 2 && w[0] == "wanted") Game.LocalPlayer.WantedLevel = (int)Number(w[1]);
        else if (w.Length == 2 && w[0] == "time") World.CurrentDate = World.CurrentDate.Date.AddHours(Number(w[1]));
        else if (w.Length == 2 && w[0] == "weather") World.Weather = (Weather)Enum.Parse(typeof(Weather), w[1], true);
        else if (w.Length == 3 && w[0] == "stat")
        {
            // Enum.Parse also accepts a number, so "stat 420 1" sets that statistic even though it
            // has no name.
            Game.Statistics[(IntegerStatistic)Enum.Parse(typeof(IntegerStatistic), w[1], true)] = (int)Number(w[2]);
        }
        else if (w.Length == 3 && w[0] == "native")
        {
            bool flag;
            // "true" or "false" becomes a bool and anything else a float. So "native X 3" answers
            // 3f, which Function.Call<T> converts with Convert.ChangeType.
            object answer = bool.TryParse(w[2], out flag) ? (object)flag : Number(w[2]);
            // The name is upper-cased because answers are looked up by exact name. The answer
            // ignores the call's arguments and replaces any earlier answer.
            Function.Answers[w[1].ToUpperInvariant()] = args => answer;
        }
        else return false;
        return true;
    }

    /// <summary>
    /// Invariant culture makes "0.5" read the same on every machine.
    /// </summary>
    static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

    static bool ParseKey(string name, out Keys key)
    {
        // All-digit names are refused because Enum.TryParse accepts numbers, so "5" is not taken
        // as a key. IsDefined also refuses combined values such as "A, B".
        return Enum.TryParse(name, true, out key) && Enum.IsDefined(typeof(Keys), key) && !name.All(char.IsDigit);
    }

    static void Frame()
    {
        Host.Run(Host.FrameMs);
        Report();
    }

    static void Report()
    {
        // Gives a prefix such as "[   1.5s] ", which is 10 characters for times below 10000 s.
        string time = string.Format("[{0,6:0.0}s] ", Host.Now / 1000.0);
        // Skips texts already printed. A multi-line text is printed on one line, joined with " |
        // ".
        foreach (string text in Host.Texts.Skip(textsShown)) Console.WriteLine(time + "text: " + text.Replace(Environment.NewLine, " | "));
        textsShown = Host.Texts.Count;
        // Errors is cleared after printing so each exception appears once.
        foreach (Exception e in Host.Errors) Console.WriteLine(time + "error: " + e);
        Host.Errors.Clear();

        string drawn = Describe(Host.LastFrame.Items);
        if (drawn != lastDrawn) Console.WriteLine(time + "draw: " + drawn);
        lastDrawn = drawn;

        // Prints each ped's queued speech and clears it, so every phrase is printed once.
        foreach (Ped ped in World.Peds)
        {
            string who = ped == me ? "player" : ped.PedType == PedType.Cop ? "cop" : "ped";
            foreach (string phrase in ped.Speech) Console.WriteLine(time + who + " says: " + phrase);
            ped.Speech.Clear();
        }
        // Integer division: 1975 ms gives 1 and 2000 ms gives 2, so this block runs once per whole
        // game second.
        if (Host.Now / 1000 != second)
        {
            second = Host.Now / 1000;
            foreach (Blip blip in World.Blips) Changed(blip, time + "blip: " + blip.Name + ", " + blip.Color + ", " + blip.Display + " at (" + blip.Position + ")");
            // Checks blips that were printed before but whose Exists is now false. ToList is
            // needed because shown is changed inside the loop.
            foreach (Blip gone in shown.Keys.OfType<Blip>().Where(b => !b.Exists()).ToList())
            {
                Console.WriteLine(time + "blip gone: " + gone.Name);
                shown.Remove(gone);
            }
            Changed(me, time + "player: wanted level " + Game.LocalPlayer.WantedLevel + ", $" + Game.LocalPlayer.Money + ", holding " + (Weapon)me.Weapons.Current
                + (me.CurrentVehicle != null ? ", in a " + me.CurrentVehicle.Name : ", on foot"));
        }
        // The key is the name from its first underscore, so ENABLE_ and DISABLE_POLICE_SCANNER
        // share "_POLICE_SCANNER" and only a switch between them prints. Repeated identical calls
        // print once.
        foreach (var call in Function.Calls.Where(c => c.Name.EndsWith("POLICE_SCANNER") || c.Name == "TRIGGER_MISSION_COMPLETE_AUDIO"))
        {
            Changed(call.Name.Substring(call.Name.IndexOf('_')), time + "game: " + call.Name);
        }
        // Clears the calls so each report sees only the calls made since the last one.
        Function.Calls.Clear();
    }

    static void Changed(object thing, string description)
    {
        string before;
        // Compares the lines after their 10-character time prefix, so a line that differs only in
        // its time is not printed again.
        if (shown.TryGetValue(thing, out before) && before.Substring(10) == description.Substring(10)) return;
        shown[thing] = description;
        Console.WriteLine(description);
    }

    // Sprites in rows (a row starts where x goes back), runs of one colour counted: "StarIcon: 4 (30,30,30), 2 (255,255,255)".
    static string Describe(List<GTA.Graphics.Drawn> items)
    {
        if (items.Count == 0) return "nothing";
        var rows = new List<string>();
        string row = null, run = null;
        int count = 0;
        float lastX = float.MaxValue;
        // A null sentinel at the end sends the last run and row through the same flushing code
        // before the break.
        foreach (var item in items.Concat(new GTA.Graphics.Drawn[] { null }))
        {
            // A sprite is named by its file name without extension; a text item is named by its
            // quoted text.
            string name = item == null ? null : item.Texture != null ? Path.GetFileNameWithoutExtension(item.Texture.Name) : "\"" + item.Text + "\"";
            string colour = item == null ? null : string.Format("({0},{1},{2})", item.Color.R, item.Color.G, item.Color.B);
            // On the first item, lastX is float.MaxValue, so the X test is true and short-circuits
            // before row, which is still null, is used.
            bool newRow = item == null || item.Rectangle.X <= lastX || !row.StartsWith(name + ":");
            if (run != null && (newRow || colour != run))
            {
                // The first run follows the colon after a space and later runs follow ", ". For
                // example, x = 10, 20, 30 in dark, dark, white gives "StarIcon: 2 (30,30,30), 1
                // (255,255,255)".
                row += (row.EndsWith(":") ? " " : ", ") + count + " " + run;
                run = null;
            }
            if (row != null && newRow) rows.Add(row);
            if (item == null) break;
            if (newRow) row = name + ":";
            if (run == null) { run = colour; count = 0; }
            count++;
            lastX = item.Rectangle.X;
        }
        return string.Join(" | ", rows);
    }
}
