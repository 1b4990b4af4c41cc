/*
 * Exercises the mod's rules one test at a time through the Play harness. Each test builds a fresh
 * session from an ini text and a list of crime counts, then places cops, cars and game answers. It
 * then calls Start so Main reads those files, and advances game time with Wait, which also fails
 * the test if the host has recorded any error. Results are read back from Main's warrant, chase,
 * player state and cop manager, and from the cops' speech, the world's blips and the texts the
 * host shows. Order matters: what must exist when the mod loads is set before Start, and what the
 * mod must notice changing is changed after it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using GTA;
using Xunit;

namespace ArrestWarrant.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Each array holds six crime counts, one per star level from 1 to 6. The first two nonzero
        /// cases straddle a boundary: 29 one-star crimes give notoriety 29 and rating 1, while a
        /// single 2-star crime reaches 30 and rating 2. Two 6-star crimes give 10000 and rating 6.
        /// </summary>
        [Theory]
        [InlineData(new[] { 0, 0, 0, 0, 0, 0 }, 0, 0)]
        [InlineData(new[] { 29, 0, 0, 0, 0, 0 }, 29, 1)]
        [InlineData(new[] { 0, 1, 0, 0, 0, 0 }, 30, 2)]
        [InlineData(new[] { 0, 0, 0, 0, 0, 2 }, 10000, 6)]
        public void Warrant_NotorietyAndRatingThresholds(int[] crimes, int notoriety, int rating)
        {
            // Play writes the counts into the .dat file after two '#' lines, and Start has the mod
            // read it, so nothing beyond Start is needed before the asserts.
            new Play("", crimes).Start();
            Assert.Equal(notoriety, Main.Warrant.Notoriety);
            Assert.Equal(rating, Main.Warrant.Rating);
        }

        [Fact]
        public void Settings_AlwaysShowStarsTurnsOffTheOthers_BribeCostsAreCapped_InventoryAlertsTurnOnInventoryChecks()
        {
            // Every value here is set so that a rule has to override or derive it. The stars flag
            // is given as true, the bribe cost is far above the cap, and the inventory checks are
            // turned on only through the knife weight.
            new Play("[HUD]\nAlwaysShowStars=true\nWarrantStars_ShowWhileIDed=true\n"
                + "[BRIBES]\nBribeCost_OneStar=2000000000\n[WEIGHTED ALERT EVENTS]\nInventoryKnifeAlert=10\n");
            // Only a Settings object is built, with no Start. It reads the ini that Play just
            // wrote into the fresh current folder.
            var ini = new Settings();
            Assert.False(ini.WarrantStars_ShowWhileIDed);
            Assert.Equal(999999999, ini.BribeCost[0]);
            Assert.True(ini.InventoryWeaponsAlertCops);
        }

        /// <summary>
        /// The four levels pin the indicator's colour bands: 0 is white, 1 is blue, 30 is yellow
        /// and 75 is the bounty colour.
        /// </summary>
        [Theory]
        [InlineData(0, BlipColor.White)]
        [InlineData(1, BlipColor.Blue)]
        [InlineData(30, BlipColor.Yellow)]
        [InlineData(75, BlipColor.BountyHit)]
        public void AlertIndicator_ColourByLevel(int level, BlipColor colour)
        {
            var play = new Play();
            Ped cop = play.Cop(3, 4);
            play.Start();
            // One tick lets the cop manager pick up the cop, so Tracked finds it.
            play.Wait(1);
            // ForceSet and a direct Update set the colour at once, without waiting for what the
            // cop sees to move the level.
            play.Tracked(cop).Alert.ForceSet(level);
            play.Tracked(cop).Alert.Indicator.Update();
            // Single also checks that the cop's indicator is the only blip in the world.
            Assert.Equal(colour, World.Blips.Single().Color);
        }

        [Theory]
        [InlineData("running", 10)]
        [InlineData("jumping", 5)]
        [InlineData("climbing", 10)]
        [InlineData("bumping", 10)]
        [InlineData("dead body", 20)]
        [InlineData("emergency vehicle", 70)]
        public void CopAlert_ForWhatTheCopSeesThePlayerDo(string seen, int alert)
        {
            // Both weights are zeroed, so each expected level carries no adjustment from notoriety
            // or from being in a vehicle.
            var play = new Play("[WEIGHTED ALERT EVENTS]\nWeight_LowNotoriety=0\nWeight_Vehicle=0\n");
            Ped cop = play.Cop(0, 3);
            Play.SeeEachOther();
            // The plain spotting native is answered as well as the in-front one, so either check
            // succeeds.
            Play.Answer("HAS_CHAR_SPOTTED_CHAR", true);
            switch (seen)
            {
                // A speed of 5 along y counts as running. The other cases leave the player
                // standing.
                case "running": play.Me.Velocity = new Vector3(0, 5, 0); break;
                case "jumping": play.Me.isInAir = true; break;
                case "climbing": Play.Answer("IS_PED_CLIMBING", true); break;
                case "bumping":
                    // A slow walk of speed 1 toward a ragdolling ped 0.3 units ahead is what
                    // counts as a bump.
                    play.Me.Velocity = new Vector3(0, 1, 0);
                    World.CreatePed(new Model(7), new Vector3(0, 0.3f, 0)).isRagdoll = true;
                    break;
                // A ped with zero health one unit away is the body the cop sees.
                case "dead body": World.CreatePed(new Model(7), new Vector3(1, 0, 0)).Health = 0; break;
                default:
                    // The player sits in a car that the game reports as a police vehicle, which
                    // gives the highest of these levels, 70.
                    play.InACar();
                    Play.Answer("IS_CHAR_IN_ANY_POLICE_VEHICLE", true);
                    break;
            }
            play.Start();
            play.Wait(2);                                   // two ticks: a jump is seen once, a bump only once the player's speed is known
            Assert.Equal(alert, play.Tracked(cop).Alert.Level);
        }

        [Fact]
        public void AlertIndicator_FlashAlternatesWithTheAlertColour_AndEndsOnIt()
        {
            var play = new Play();
            Ped cop = play.Cop(3, 4);
            play.Start();
            play.Wait(1);
            Alert alert = play.Tracked(cop).Alert;
            alert.ForceSet(100);
            alert.Indicator.Update();
            // The alert is forced to 100 first, so the colour between flashes is the bounty
            // colour.
            alert.Indicator.SetFlashes(BlipColor.Red, 2);

            // Five Flash calls are made, one more than two red flashes need. The last shows that
            // once the flashes run out the blip stays on the alert colour.
            var colours = Enumerable.Range(0, 5).Select(i => { alert.Indicator.Flash(); return World.Blips.Single().Color; }).ToArray();
            Assert.Equal(new[] { BlipColor.Red, BlipColor.BountyHit, BlipColor.Red, BlipColor.BountyHit, BlipColor.BountyHit }, colours);
            Assert.False(alert.Indicator.IsFlashing);
        }

        [Fact]
        public void RecklessCrimeNames_InTheirOrder()
        {
            // With all nine flags set, every name appears, in this fixed order, joined by a comma
            // and a space.
            Assert.Equal("Hit Pedestrian, Hit Vehicle, Hit Object, Hit Wall or Pavement, Wrong Way, Ran Light, Speeding, Off Road, Unsafe Vehicle",
                Alert.GetRecklessCrimeNames(Enumerable.Repeat(true, 9).ToArray()));
            // The third flag yields Wrong Way and the last yields Unsafe Vehicle, so a flag's
            // index is not its place in the full list.
            Assert.Equal("Wrong Way, Unsafe Vehicle", Alert.GetRecklessCrimeNames(new[] { false, false, true, false, false, false, false, false, true }));
        }

        [Theory]
        [InlineData(0, 5, "N")]
        [InlineData(0, -5, "S")]
        [InlineData(5, 0, "E")]
        [InlineData(-5, 0, "W")]
        [InlineData(4, 4, "NE")]
        [InlineData(4, -4, "SE")]
        [InlineData(-4, 4, "NW")]
        [InlineData(-4, -4, "SW")]
        public void CopStats_NameTheSideOfThePlayerTheCopStandsOn(float x, float y, string side)
        {
            var play = new Play();
            play.Cop(x, y);
            play.Start();
            // The stats display is switched on by a host command before the tick that writes it.
            Host.Command("togglestats");
            play.Wait(1);
            // The side is the last word on its line, so the space before it and the newline after
            // it keep, for example, "E" from matching inside "NE".
            Assert.Contains(" " + side + Environment.NewLine, Host.Texts.Last());
        }

        [Theory]
        [InlineData(new[] { 0, 0, 0, 0, 0, 0 }, 5000, 0, false, "No active arrest warrant")]
        [InlineData(new[] { 0, 1, 0, 0, 0, 0 }, 4000, 0, false, "Need $6,000 more for a 2-star bribe")]
        [InlineData(new[] { 1, 0, 0, 0, 0, 0 }, 5000, 1, false, "Can't bribe during pursuit")]
        [InlineData(new[] { 1, 0, 0, 0, 0, 0 }, 5000, 0, true, "Can't bribe during interrogation")]
        public void Bribe_Refusals(int[] crimes, int money, int wantedLevel, bool interrogated, string refusal)
        {
            var play = new Play("", crimes);
            Game.LocalPlayer.Money = money;
            play.Start();
            Game.LocalPlayer.WantedLevel = wantedLevel;
            // Wanted level and interrogation are set after Start, as the running mod would see
            // them.
            Main.CopMgr.InterrogationInProgress = interrogated;
            Host.Press(Keys.NumPad5);
            Assert.Equal(refusal, Host.Texts.Last());
            // A refusal must not leave the player in the bribing activity.
            Assert.NotEqual(PlayerActivity.Bribing, Main.PlayerState.Activity);
        }

        [Fact]
        public void BribeMenu_WrapsStarLevels_PaysOnlyWhatTheMoneyCovers_RemovesAndResets()
        {
            // With no contact to meet, the menu opens on the first press. The crimes are two
            // 1-star and one 6-star.
            var play = new Play("[BRIBES]\nMeetContactToBribe=false\n", 2, 0, 0, 0, 0, 1);
            Game.LocalPlayer.Money = 1500;
            play.Start();
            Host.Press(Keys.NumPad5);
            // Carriage returns are removed, so the menu's line break compares as a bare newline.
            Assert.StartsWith("1-star crimes: 2\n(worth 1 notoriety, $1k each)", Host.Texts.Last().Replace("\r", ""));
            // NumPad4 steps down from the first level and wraps to the highest level that has
            // crimes.
            Host.Press(Keys.NumPad4);
            Assert.StartsWith("6-star crimes: 1", Host.Texts.Last());
            Host.Press(Keys.NumPad8);                       // $800,000 is more than the player has
            Assert.Equal(1500, Game.LocalPlayer.Money);
            // NumPad6 wraps forward to 1-star. The first NumPad8 pays $1,000, leaving $500. The
            // second buys nothing, because $500 does not cover another $1,000.
            Host.Press(Keys.NumPad6);
            Host.Press(Keys.NumPad8);
            Host.Press(Keys.NumPad8);
            Assert.StartsWith("1-star crimes: 2  [ 1 after bribe ]", Host.Texts.Last());
            Assert.Equal(500, Game.LocalPlayer.Money);
            // NumPad2 takes one crime back off the bribe and refunds its cost.
            Host.Press(Keys.NumPad2);
            Assert.Equal(1500, Game.LocalPlayer.Money);
            Host.Press(Keys.NumPad8);
            // Delete drops the pending bribe: the money returns, and the crime counts stay as they
            // were in the file.
            Host.Press(Keys.Delete);
            Assert.Equal(1500, Game.LocalPlayer.Money);
            Assert.Equal(new[] { 2, 0, 0, 0, 0, 1 }, Main.Warrant.Crimes);

            // Pressing the bribe key with the menu open cancels it and returns the player to no
            // activity.
            Host.Press(Keys.NumPad5);
            Assert.Equal("Bribe cancelled", Host.Texts.Last());
            Assert.Equal(PlayerActivity.None, Main.PlayerState.Activity);
        }

        [Fact]
        public void BribeMeeting_CancelledByTheKeyBeforeIt_OrByWalkingAwayFromTheContact()
        {
            var play = new Play("", 1, 0, 0, 0, 0, 0);
            Game.LocalPlayer.Money = 5000;
            play.Start();
            Host.Press(Keys.NumPad5);
            // Six seconds let the contact's blip appear. Pressing the key again before reaching it
            // cancels the bribe and removes the blip.
            play.Wait(6);
            Host.Press(Keys.NumPad5);
            Assert.Equal("Bribe cancelled", Host.Texts.Last());
            Assert.Empty(World.Blips);

            play.Wait(5);
            Host.Press(Keys.NumPad5);
            play.Wait(6);
            // Standing on the blip's position for six seconds starts the meeting.
            play.Me.Position = World.Blips.Single().Position;
            play.Wait(6);
            Assert.Equal(PlayerActivity.Bribing, Main.PlayerState.Activity);
            // Ten units away from the contact ends the meeting within one tick.
            play.Me.Position += new Vector3(10, 0, 0);
            play.Wait(1);
            Assert.Equal("Bribe cancelled", Host.Texts.Last());
            Assert.Equal(PlayerActivity.None, Main.PlayerState.Activity);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PulledOver_CopSpeaksOfTheTrafficCrimeSeen(bool speeding)
        {
            // Each case sets only the weight of its own traffic crime. That way, the crime the cop
            // saw decides the speech.
            var play = new Play(speeding ? "[UNWEIGHTED ALERT EVENTS]\nDriving_Speeding=100\n" : "[UNWEIGHTED ALERT EVENTS]\nDriving_RanLight=100\n");
            Ped cop = play.Cop(0, 2);
            Vehicle car = play.InACar();
            Play.SeeEachOther();
            if (speeding) car.Speed = 35;
            else Play.RunsALightFor(1500);
            // The car stops 1.5 s in, which is also when the red-light report ends.
            Host.After(1500, () => car.Speed = 0);
            play.Start();
            play.Wait(6);

            // The cop asks for ID first and then names the crime. A run red light is voiced as
            // reckless driving, and no wanted level follows.
            Assert.Equal(new[] { "ASK_FOR_ID", speeding ? "PULLED_OVER_SPEEDING" : "PULLED_OVER_RECKLESS" }, cop.Speech);
            Assert.Equal(0, Game.LocalPlayer.WantedLevel);
        }

        [Fact]
        public void Interrogation_FailsWhenThePlayerWalksAway()
        {
            var play = new Play("[WEIGHTED ALERT EVENTS]\nKnifeAlert=100\n");
            Ped cop = play.CopSeesMeHolding(Weapon.Melee_Knife, 0, 2);
            play.Start();
            play.Wait(3);
            Assert.Equal(CopActivity.Interrogating, play.Tracked(cop).Status);

            // The player stands on the far side, 2 units away, and moves away from the cop.
            play.Me.Position = new Vector3(0, -2, 0);
            play.Me.Velocity = new Vector3(0, -1, 0);
            play.Wait(1);
            Assert.Contains("SOLICIT_BUM_RESP_NEG", play.Me.Speech);
            Assert.Contains("Crime spotted: Noncompliance", Host.Texts);
            // Leaving counts as a new crime, with a refusal line from the player and a 1-star
            // wanted level.
            Assert.Equal(1, Game.LocalPlayer.WantedLevel);
        }

        [Theory]
        [InlineData(IntegerStatistic.TimesBeenArrested, "", 0, true)]
        [InlineData(IntegerStatistic.TimesDied, "", 0, false)]
        [InlineData(IntegerStatistic.TimesDied, "[COP BEHAVIOR]\nOnChaseDeath_ClearWarrant=false\n", 1, false)]
        public void ChaseEnd_ByArrestOrDeath_AsTheSettingsSay(IntegerStatistic ending, string ini, int rating, bool keepsWeapons)
        {
            // One 1-star crime and a held handgun give the ending something to clear and something
            // to take.
            var play = new Play(ini, 1, 0, 0, 0, 0, 0);
            play.Hold(Weapon.Handgun_Glock);
            play.Start();
            Game.LocalPlayer.WantedLevel = 2;
            play.Wait(2);
            Assert.True(Main.Chase.InProgress);

            // The statistic records whether the chase ended by arrest or by death. Control is
            // withheld for 3 s and then returned, inside the 5 s wait.
            Game.Statistics[ending] = 1;
            Game.LocalPlayer.WantedLevel = 0;
            Game.LocalPlayer.CanControlCharacter = false;
            Host.After(3000, () => Game.LocalPlayer.CanControlCharacter = true);
            play.Wait(5);

            Assert.False(Main.Chase.InProgress);
            Assert.Equal(rating, Main.Warrant.Rating);
            // The cleared text shows exactly when the rating falls to 0. Only the death case with
            // clearing switched off keeps rating 1.
            Assert.Equal(rating == 0, Host.Texts.Contains("Arrest warrant cleared"));
            // The handgun is still held after an arrest and gone after a death.
            Assert.Equal(keepsWeapons, play.Me.Weapons.inSlot(WeaponSlot.Handgun).isPresent);
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(14, false)]
        public void ChaseStart_AtFourStars_IdentifiesThePlayerUnlessMasked(int variation, bool identified)
        {
            var play = new Play();
            play.Cop(3, 4);
            // The answer fixes the drawable variation the mod reads from the player. With 14, no
            // identification follows.
            Play.Answer("GET_CHAR_DRAWABLE_VARIATION", variation);
            play.Start();
            play.Wait(1);
            // The cop must already be tracked when four stars are reached, hence the tick before
            // it.
            Game.LocalPlayer.WantedLevel = 4;
            play.Wait(1);
            Assert.Equal(identified, Host.Texts.Contains("Identified for new 4-star crime"));
        }

        [Fact]
        public void CarjackedCars_LeftByThePlayer_AreStillTracked_EachReportedOnceItsOwnOwnerIsGone()
        {
            // A report chance of 100 per second makes each report certain once its minimum of 3
            // seconds has passed.
            var play = new Play("[THEFT REPORTING]\nStolenVehicle_ReportChancePerSec=100\nCarjackedVehicle_MinSecs=3\n");
            play.Start();
            play.Wait(1);
            Func<Vehicle, Ped> carjack = car =>
            {
                Ped owner = World.CreatePed(new Model(7), car.Position);
                owner.SetVehicle(car);
                play.GetInto(car);                          // he is out once the player sits in his car
                owner.SetVehicle(null);
                play.Wait(1);
                play.Me.SetVehicle(null);
                return owner;
            };
            Vehicle first = play.Car(), second = play.Car(), third = play.Car();
            Ped firstOwner = carjack(first), secondOwner = carjack(second);
            firstOwner.Delete();
            play.Wait(4);
            // Only the car whose owner was deleted is reported. The second car's owner still
            // exists.
            Assert.Equal(1, Main.Warrant.GetVehicleWantedLevel(first));

            carjack(third);                                 // takes the place the reported first car left
            secondOwner.Delete();
            play.Wait(4);
            Assert.Equal(1, Main.Warrant.GetVehicleWantedLevel(second));
            // The third car was carjacked only a moment before, and its owner is still present.
            Assert.Equal(0, Main.Warrant.GetVehicleWantedLevel(third));
        }

        [Fact]
        public void WantedVehicle_RecognisedByAnInvestigatingCop_ResumesItsStars()
        {
            var play = new Play("[THEFT REPORTING]\nStolenVehicle_ReportChancePerSec=100\nParkedVehicle_MinSecs=1\n"
                + "[UNWEIGHTED ALERT EVENTS]\nDriving_RanLight=40\n[COP BEHAVIOR]\nVehicleID_MinSecs=1\nVehicleID_ChanceMultiplier=100\n");
            Vehicle car = play.Car();
            // A parked car with its engine running is what gets reported as stolen once the player
            // takes it.
            car.EngineRunning = true;
            play.Start();
            play.Wait(1);
            play.GetInto(car);
            play.Wait(2);
            Assert.Equal(1, Main.Warrant.GetVehicleWantedLevel(car));

            play.Cop(0, 8);
            Play.SeeEachOther();
            Play.RunsALightFor(1500);
            play.Wait(4);
            // A new light offence seen by the cop brings back the car's old star level rather than
            // a fresh one.
            Assert.Contains("Vehicle identified for past 1-star crime", Host.Texts);
            Assert.Equal(1, Game.LocalPlayer.WantedLevel);
        }

        [Fact]
        public void Chase_InACar_TheCopThatSeesItMarksTheVehicleWanted()
        {
            var play = new Play("[COP BEHAVIOR]\nVehicleID_ChanceMultiplier=100\n");
            Vehicle car = play.InACar();
            play.Cop(0, 8);
            Play.SeeEachOther();
            play.Start();
            play.Wait(1);
            // Two stars are set after the cop is tracked, so the identification in the car carries
            // that level.
            Game.LocalPlayer.WantedLevel = 2;
            play.Wait(6);
            Assert.Contains("Vehicle identified for new 2-star crime", Host.Texts);
            Assert.Equal(2, Main.Warrant.GetVehicleWantedLevel(car));
        }

        [Fact]
        public void NightAndRain_FollowTheGame_AndLowerTheAlertASightingGives()
        {
            var play = new Play("[WEIGHTED ALERT EVENTS]\nKnifeAlert=30\nWeight_Rain=-3\n");
            Ped cop = play.CopSeesMeHolding(Weapon.Melee_Knife, 3, 4);
            play.Start();
            play.Wait(1);
            // A knife seen at a distance of 5 changes the alert by 18 in daylight and dry weather.
            Assert.Equal(18, play.Tracked(cop).Alert.Change);

            // Eleven hours on from the session's date falls at night, as the IsNight check
            // confirms.
            World.CurrentDate = World.CurrentDate.AddHours(11);
            World.Weather = Weather.Raining;
            play.Wait(1);
            Assert.True(Main.World.IsNight && Main.World.IsRaining);
            // Night takes 5 off the change and the configured rain weight takes another 3, so the
            // change drops from 18 to 10.
            Assert.Equal(18 - 5 - 3, play.Tracked(cop).Alert.Change);
        }

        [Fact]
        public void InventoryWeapon_CarriedNotHeld_GivesTheInventorySetting()
        {
            var play = new Play("[WEIGHTED ALERT EVENTS]\nInventoryKnifeAlert=10\nWeight_LowNotoriety=0\n");
            Ped cop = play.Cop(0, 3);
            // The knife has ammo but is never selected, so only the inventory check can see it.
            play.Me.Weapons[Weapon.Melee_Knife].Ammo = 1;
            Play.SeeEachOther();
            play.Start();
            play.Wait(1);
            Assert.Equal(10, play.Tracked(cop).Alert.Level);
        }

        [Fact]
        public void AtNight_TheWeaponSpotChanceIsLowerByTheNightWeight()
        {
            // The night weight outweighs the spot chance, so no sighting is expected in five
            // seconds.
            var play = new Play("[COP BEHAVIOR]\nSpotChancePerSec_SmallGun=150\n[WEIGHTED ALERT EVENTS]\nWeight_Night=-200\n");
            World.CurrentDate = World.CurrentDate.AddHours(11);
            play.CopSeesMeHolding(Weapon.Handgun_Glock, 3, 4);
            play.Start();
            play.Wait(5);
            Assert.DoesNotContain("Crime spotted: Illegal Weapon", Host.Texts);
            Assert.Equal(0, Game.LocalPlayer.WantedLevel);
        }

        [Fact]
        public void InterrogatingCop_SpotsAHeldGunForCertain_EvenWithARainBonus()
        {
            // The spot chance is negative even with the rain weight added, and face ID is off. The
            // sighting must therefore come from the interrogation at 2 units, not from that
            // chance.
            var play = new Play("[COP BEHAVIOR]\nSpotChancePerSec_SmallGun=-20\nFaceID_ChanceMultiplier=0\n[WEIGHTED ALERT EVENTS]\nWeight_Rain=5\n");
            World.Weather = Weather.Raining;
            Ped cop = play.CopSeesMeHolding(Weapon.Handgun_Glock, 0, 2);
            play.Start();
            play.Wait(8);
            Assert.Contains("ASK_FOR_ID", cop.Speech);
            Assert.Contains("Crime spotted: Illegal Weapon", Host.Texts);
        }
    }
}
