using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Native;
using Xunit;

namespace ArrestWarrant.Tests
{
    /// <summary>One test a job of ../shared/JOBS.md, each starting Main as the ScriptHook does.</summary>
    public class JobTests
    {
        [Fact]
        public void Start_LoadsWarrantTexturesAndCommands_ThenShowsStarsForAWhile()
        {
            var play = new Play("", 2, 1, 0, 0, 0, 0);
            play.Start();
            play.Wait(1);

            // Warrant counts of 2 and 1 give notoriety 32 and rating 2, while the other four
            // counts stay 0.
            Assert.Equal(32, Main.Warrant.Notoriety);
            Assert.Equal(2, Main.Warrant.Rating);
            // Six star sprites: four dark, then two white for rating 2.
            Assert.Equal(Play.Repeat(Play.Dark, 4).Concat(Play.Repeat(Play.White, 2)), Play.Stars());
            Assert.True(Host.Command("reloadini"));
            Assert.True(Host.Command("togglestats"));
            // Four more seconds with no key pressed leave nothing drawn, so the start-up stars
            // vanish before 5 s.
            play.Wait(4);
            Assert.Empty(Host.LastFrame.Items);
        }

        [Fact]
        public void ReloadIni_ChangedKeyTakesEffectWithoutRestart()
        {
            var play = new Play("", 1, 0, 0, 0, 0, 0);
            play.Start();
            play.Wait(5);
            // The file changes only after Start, so F5 stays unbound until "reloadini" reads it
            // again.
            File.WriteAllText(Play.Ini, "[KEYS]\nShowStarsKey=F5\n");

            Host.Press(Keys.F5);
            play.Wait(1);
            Assert.Empty(Play.Stars());

            Host.Command("reloadini");
            Host.Press(Keys.F5);
            play.Wait(1);
            Assert.Equal(6, Play.Stars().Length);
        }

        [Fact]
        public void ToggleStats_ShowsNearestCopEachTick_UntilToggledOff()
        {
            var play = new Play();
            // The cop at (3, 4) is 5 m away and east of north, which the status text shows as "5
            // NE".
            play.Cop(3, 4);
            play.Start();
            play.Wait(1);

            Host.Command("togglestats");
            play.Wait(2);
            // Two seconds give exactly two matching texts, one per tick.
            Assert.Equal(2, Host.Texts.Count(t => t.StartsWith("Status: None") && t.Contains("Alert: 0%") && t.Contains("Distance: 5 NE")));

            Host.Command("togglestats");
            int shown = Host.Texts.Count;
            play.Wait(2);
            Assert.Equal(shown, Host.Texts.Count);
        }

        [Fact]
        public void ShowStarsKey_InAVehicle_DrawsWarrantAndVehicleStars_ThenHidesThem()
        {
            var play = new Play("", 1, 0, 0, 0, 0, 0);
            play.InACar();
            play.Start();
            // Waiting 5 s first lets the start-up stars vanish, so later stars come only from the
            // key.
            play.Wait(5);
            Assert.Empty(Host.LastFrame.Items);

            Host.Press(Keys.NumPad0);
            play.Wait(1);
            int dimmed = System.Drawing.Color.FromArgb(120, 30, 30, 30).ToArgb();
            // Twelve sprites: six warrant stars (five dark, one white), then six vehicle stars all
            // dimmed to alpha 120.
            Assert.Equal(Play.Repeat(Play.Dark, 5).Concat(new[] { Play.White }).Concat(Play.Repeat(dimmed, 6)), Play.Stars());

            play.Wait(3);
            Assert.Empty(Host.LastFrame.Items);
        }

        [Fact]
        public void ModToggle_DisablesEverything_ThenEnablesAgain()
        {
            var play = new Play("", 1, 0, 0, 0, 0, 0);
            play.Cop(3, 4);
            play.Start();
            play.Wait(1);
            Assert.Single(Main.CopMgr.Cops);
            Assert.Single(World.Blips);

            // While disabled, the tracked cop and its blip are gone and NumPad0 draws nothing.
            Play.ToggleMod();
            Host.Press(Keys.NumPad0);
            play.Wait(2);
            Assert.Equal("Arrest Warrant disabled", Host.Texts.Last());
            Assert.Empty(Main.CopMgr.Cops);
            Assert.Empty(World.Blips);
            Assert.Empty(Host.LastFrame.Items);

            Play.ToggleMod();
            Host.Press(Keys.NumPad0);
            play.Wait(1);
            Assert.Equal("Arrest Warrant enabled", Host.Texts.Last());
            Assert.Equal(6, Play.Stars().Length);
            Assert.Single(Main.CopMgr.Cops);
        }

        [Fact]
        public void CopAlert_RisesWithAWeaponSeen_FlashesItsBlip_AndDrainsWhenNothingHappens()
        {
            var play = new Play();
            Ped cop = play.CopSeesMeHolding(Weapon.Melee_Knife, 3, 4);
            play.Start();
            play.Wait(1);

            Blip blip = World.Blips.Single(b => b.Ped == cop);
            Assert.Equal(8, play.Tracked(cop).Alert.Level);   // KnifeAlert 20, less 10 (low notoriety) and 2 (distance)
            Assert.Equal(BlipColor.Blue, blip.Color);
            // Run(125) is five 25 ms frames; the blip's colour alternates every 125 ms while alert
            // rises.
            Host.Run(125);
            Assert.Equal(BlipColor.White, blip.Color);        // flashes white while rising
            Host.Run(125);
            Assert.Equal(BlipColor.Blue, blip.Color);

            play.Me.Weapons.Unarmed.Select();
            Play.SeeEachOther(false);
            // With no weapon and no sight, alert drains from 8 to 5 in 2.75 s and reaches 0 within
            // 5 s more, leaving the blip white.
            play.Wait(2.75);
            Assert.Equal(5, play.Tracked(cop).Alert.Level);
            play.Wait(5);
            Assert.Equal(0, play.Tracked(cop).Alert.Level);
            Assert.Equal(BlipColor.White, blip.Color);
        }

        [Fact]
        public void RecklessDriving_SeenAtFullAlert_GivesAStarAndNamesTheCrimes()
        {
            var play = new Play();
            play.Cop(0, 10);
            Vehicle car = play.InACar();
            car.Speed = 35;
            Play.SeeEachOther();
            // The answer 0 replaces the stub's -1 ("never"), so the light was run just now; speed
            // 35 adds Speeding.
            Play.Answer("GET_TIME_SINCE_PLAYER_RAN_LIGHT", 0);
            play.Start();
            play.Wait(3);

            Assert.Contains("Reckless driving spotted: Ran Light, Speeding", Host.Texts);
            Assert.Equal(1, Game.LocalPlayer.WantedLevel);
        }

        [Fact]
        public void IllegalWeapon_SpottedByACop_GivesAStar()
        {
            // The raised chance makes the cop spot the pistol within the one-second wait.
            var play = new Play("[COP BEHAVIOR]\nSpotChancePerSec_SmallGun=200\n");
            Ped cop = play.CopSeesMeHolding(Weapon.Handgun_Glock, 3, 4);
            play.Start();
            play.Wait(1);

            Assert.Contains("Crime spotted: Illegal Weapon", Host.Texts);
            Assert.Contains("TurnTo", cop.Task.All);
            Assert.Contains("SPOT_WEAPON", cop.Speech);
            Assert.Equal(1, Game.LocalPlayer.WantedLevel);
        }

        [Fact]
        public void Investigation_FollowsTellsToStop_SearchesWhenLost_ThenGivesUp()
        {
            // At 12 m, KnifeAlert 60 lifts alert to 100 within 3 s.
            var play = new Play("[WEIGHTED ALERT EVENTS]\nKnifeAlert=60\n");
            Ped cop = play.CopSeesMeHolding(Weapon.Melee_Knife, 0, 12);
            World.Streets.Add(new Vector3(500, 500, 0));
            play.Start();
            play.Wait(3);
            Assert.Equal(100, play.Tracked(cop).Alert.Level);
            Assert.Equal(CopActivity.Investigating, play.Tracked(cop).Status);
            Assert.Contains(Function.Calls, c => c.Name == "TASK_FOLLOW_NAV_MESH_TO_COORD_NO_STOP" && c.Args[0] == cop);

            // Moving away at 5 m/s while investigated makes the cop say SPOT_CRIME.
            play.Me.Velocity = new Vector3(5, 0, 0);
            play.Wait(1);
            Assert.Contains("SPOT_CRIME", cop.Speech);

            play.Me.Velocity = Vector3.Zero;
            Play.SeeEachOther(false);
            play.Wait(10);
            Assert.True(play.Tracked(cop).Investigation.NumGuesses > 0);
            // About a minute after losing sight, the cop says LOST_HIM, drops the investigation
            // and wanders.
            play.Wait(50);
            Assert.Contains("LOST_HIM", cop.Speech);
            Assert.Null(play.Tracked(cop).Investigation);
            Assert.Equal("WanderAround", cop.Task.Last);
        }

        [Fact]
        public void Interrogation_AsksForId_ThenFailsWithAStarForNoncompliance()
        {
            // With the face-ID multiplier at 0, the cop at 2 m has to ask for ID instead.
            var play = new Play("[WEIGHTED ALERT EVENTS]\nKnifeAlert=100\n[COP BEHAVIOR]\nFaceID_ChanceMultiplier=0\n");
            Ped cop = play.CopSeesMeHolding(Weapon.Melee_Knife, 0, 2);
            bool frozen = false;
            // Sampled at 2050 ms, because control has returned to the player by the end of the
            // wait.
            Host.After(2050, () => frozen = play.Me.FreezePosition && !Game.LocalPlayer.CanControlCharacter);
            play.Start();
            play.Wait(3);

            Assert.True(frozen);
            Assert.Contains("TurnTo", play.Me.Task.All);
            Assert.Equal(new[] { "ASK_FOR_ID" }, cop.Speech);
            // An object is attached to the cop during the interrogation and is removed when it
            // fails.
            Assert.Same(cop, World.Objects.Single().AttachedTo);
            Assert.True(Game.LocalPlayer.CanControlCharacter);

            play.Wait(30);
            // PLACE_HANDS_ON_HEAD is the phrase just before the wanted-level speech.
            Assert.Equal("PLACE_HANDS_ON_HEAD", cop.Speech[cop.Speech.IndexOf("WANTED_LEVEL_INC_TO_1") - 1]);
            int noncompliance = Host.Texts.IndexOf("Crime spotted: Noncompliance");
            Assert.Equal("Identified for new 1-star crime", Host.Texts[noncompliance + 1]);
            Assert.Equal(1, Game.LocalPlayer.WantedLevel);
            Assert.Empty(World.Objects);
        }

        [Fact]
        public void Chase_IdentifiesThePlayer_EscapeAddsToWarrantAndHighAlert_ThenPursuitResumes()
        {
            var play = new Play("[COP BEHAVIOR]\nGrayStarsSecs=2\nFaceID_ChanceMultiplier=10\n");
            Ped cop = play.Cop(3, 4);
            Play.SeeEachOther();
            play.Start();
            play.Wait(1);

            Game.LocalPlayer.WantedLevel = 2;
            // Once the game gives two stars in sight of the cop, the cop asks for backup and
            // identifies the player, and one EyeIcon is drawn.
            play.Wait(3);
            Assert.Contains("REQUEST_BACKUP", cop.Speech);
            Assert.Contains("Identified for new 2-star crime", Host.Texts);
            Assert.Single(Play.Stars("EyeIcon.png"));

            Play.SeeEachOther(false);
            // With the stars greyed out and out of sight, 6 s are enough to escape: wanted level
            // 0, one crime added at index 1, and 110 to 120 s of high alert shown as "Ns".
            Play.Answer("PLAYER_HAS_GREYED_OUT_STARS", true);
            play.Wait(6);
            Assert.Equal(0, Game.LocalPlayer.WantedLevel);
            Assert.Contains("1 crime added to warrant.", Host.Texts);
            Assert.Equal(new[] { 0, 1, 0, 0, 0, 0 }, Main.Warrant.Crimes);
            Assert.Equal(2, Main.Warrant.Rating);
            Assert.InRange(Main.Chase.HighAlertSecs, 110, 120);
            Assert.Contains(Host.LastFrame.Items, i => i.Text == Main.Chase.HighAlertSecs + "s");

            Play.SeeEachOther();
            // Seen again during high alert, the same 2-star pursuit comes back.
            play.Wait(3);
            Assert.Contains("2-star pursuit resumed", Host.Texts);
            Assert.Equal(2, Game.LocalPlayer.WantedLevel);
        }

        [Fact]
        public void GameSaved_WritesWarrant_WhichTheNextStartReads()
        {
            var play = new Play("", 2, 1, 0, 0, 0, 0);
            play.Start();
            play.Wait(1);
            // The file is deleted after Start, so the file read below can only come from the save
            // that statistic 420 triggers.
            File.Delete(Play.Dat);

            Game.Statistics[(IntegerStatistic)420] = 1;
            play.Wait(1);
            // Past the first two lines, the six counts match the numbers given to Play.
            Assert.Equal(new[] { "2", "1", "0", "0", "0", "0" }, File.ReadAllLines(Play.Dat).Skip(2));

            // Reset and Start again read the saved file, restoring rating 2.
            Host.Reset();
            play.Start();
            Assert.Equal(2, Main.Warrant.Rating);
        }

        [Fact]
        public void HotwiredCar_IsReported_ShowsVehicleStars_AndARespayDropsIt()
        {
            var play = new Play("[THEFT REPORTING]\nStolenVehicle_ReportChancePerSec=100\nParkedVehicle_MinSecs=2\n");
            Vehicle car = play.Car();
            car.EngineRunning = true;
            play.Start();
            play.Wait(1);
            play.GetInto(car);
            play.Wait(2);

            Assert.Contains("Stolen vehicle reported", Host.Texts);
            Assert.Equal(1, Main.Warrant.GetVehicleWantedLevel(car));
            play.Wait(1);
            int dimmed = System.Drawing.Color.FromArgb(120, 30, 30, 30).ToArgb();
            // Only the vehicle's stars are drawn: vehicle level 1 shows one white star after five
            // dimmed ones.
            Assert.Equal(Play.Repeat(dimmed, 5).Concat(new[] { Play.White }), Play.Stars());

            // A respray answer clears the car's wanted level within a second.
            Play.Answer("HAS_CAR_BEEN_RESPRAYED", true);
            play.Wait(1);
            Assert.Equal(0, Main.Warrant.GetVehicleWantedLevel(car));
        }

        [Fact]
        public void Bribe_PhonesContact_MeetsHim_ThenPaysForACrime()
        {
            var play = new Play("", 2, 1, 0, 0, 0, 0);
            Game.LocalPlayer.Money = 5000;
            play.Start();
            play.Wait(5);

            Host.Press(Keys.NumPad5);
            // The text appears with no wait because key events run their handlers at once.
            Assert.Equal("Calling contact for bribery...", Host.Texts.Last());
            Assert.Equal("UseMobilePhone", play.Me.Task.Last);
            play.Wait(6);
            Assert.Contains(Host.Texts, t => t.StartsWith("\"") && t.Contains(" Meet me "));
            Blip meeting = World.Blips.Single(b => b.Name == "Bribe Meeting");

            play.Me.Position = meeting.Position;
            play.Wait(6);
            Assert.Contains(World.Peds, p => p != play.Me && p.Position.DistanceTo(meeting.Position) < 1);
            Assert.StartsWith("1-star crimes: 2", Host.Texts.Last());

            Host.Press(Keys.NumPad8);
            Host.Press(Keys.NumPad5);
            // Paying $1,000 removes one 1-star crime, taking notoriety from 32 to 31. Carriage
            // returns are stripped so the compare does not depend on the line ending.
            Assert.Equal("Paid bribe: $1,000\n\nNotoriety lost: 1\n\nCurrent notoriety: 31 (2 stars)", Host.Texts.Last().Replace("\r", ""));
            Assert.Equal(4000, Game.LocalPlayer.Money);
            Assert.Equal(new[] { 1, 1, 0, 0, 0, 0 }, Main.Warrant.Crimes);
        }

        [Fact]
        public void Surrender_HandsUpAndOneStar_CopNearbyArrests_ReleaseRestoresPursuit()
        {
            var play = new Play();
            Ped cop = play.Cop(0, 3);
            Play.SeeEachOther();
            play.Start();
            play.Wait(1);
            Game.LocalPlayer.WantedLevel = 3;
            play.Wait(1);
            play.Hold(Weapon.Handgun_Glock);

            // While F1 is held: wanted level drops from 3 to 1, the pistol is put away, and the
            // busted animation plays. The cop 3 m away then arrests.
            Host.KeyDown(Keys.F1);
            Assert.Equal(1, Game.LocalPlayer.WantedLevel);
            Assert.Equal(Weapon.Unarmed, (Weapon)play.Me.Weapons.Current);
            Assert.Equal("PlayAnimation busted busted_on_bike", play.Me.Task.Last);
            play.Wait(1);
            Assert.Contains("ARREST", play.Me.Speech);

            Host.KeyUp(Keys.F1);
            // Releasing F1 restores the three stars that surrender lowered.
            Assert.Equal(3, Game.LocalPlayer.WantedLevel);
        }

        [Fact]
        public void PoliceScanner_IsOff_ButOnInAnEmergencyVehicle()
        {
            var play = new Play();
            Vehicle ambulance = play.Car();
            ambulance.Name = "AMBULAN";
            play.Start();
            play.Wait(1);
            Assert.Contains(Function.Calls, c => c.Name == "DISABLE_POLICE_SCANNER");

            play.Me.SetVehicle(ambulance);
            // Calls are cleared after entering the ambulance, so only calls made from then on
            // count: exactly one scanner call, and it enables.
            Function.Calls.Clear();
            play.Wait(2);
            Assert.Single(Function.Calls, c => c.Name.EndsWith("POLICE_SCANNER"));
            Assert.Equal("ENABLE_POLICE_SCANNER", Function.Calls.Single(c => c.Name.EndsWith("POLICE_SCANNER")).Name);
        }
    }
}
