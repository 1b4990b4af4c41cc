using System;
using GTA;
using GTA.Native;

namespace ArrestWarrant
{
    /// <summary>
    /// Handles bribing: each crime paid for moves from Main.Warrant.Crimes into Crimes, and its
    /// cost leaves the player's money at once.
    /// </summary>
    public class Bribe
    {
        // Private fields
        private int bribeMenuCrimeLevel;
        /// <summary>
        /// Sum already taken from the player's money; ResetBribe refunds exactly this amount.
        /// </summary>
        private int totalBribeCost;
        private int bribeLocationIndex;
        private Timer bribeCallTimer;
        private Blip bribeBlip;
        private Blip bribeContactBlip;
        private Ped bribeContact;

        // Public accessors
        public int[] Crimes { get; private set; }

        public Bribe()
        {
            // Setup tasks to run once on this class
            Crimes = new int[6];
            bribeCallTimer = new Timer();
            bribeCallTimer.Tick += bribeCallTimer_Tick;
            // Five seconds of phone call before the contact answers.
            bribeCallTimer.Interval = 5000;
        }

        public void Update()
        {
            // Contact handling is needed only while a blip or contact is present.
            if ( (Game.Exists(bribeBlip)) || (Game.Exists(bribeContact))) {
                ManageContactAndBlip();
            }

            if ( (Main.PlayerState.Activity == PlayerActivity.Bribing) && !(Main.HUD.IsWaiting)) {
                // Redrawn every update because the text is shown for only two update intervals.
                ShowBribe();
            }
        }

        // React to player's key input
        public void HandleBribeKeys(object sender, KeyEventArgs e)
        {
            // Open bribe menu option for the player
            if (e.Key == Main.INI.BribeKey) {
                // If the player is currently bribing, exit bribe and cancel bribe blip/npc
                if (Main.PlayerState.Activity == PlayerActivity.Bribing) {
                    // Only complete bribe with a total cost if bribe does not require meeting a contact
                    if ( (totalBribeCost > 0) || (Main.INI.MeetContactToBribe == false) ) {
                        // With a contact required and nothing paid yet, the key does nothing and
                        // the menu stays open; walking away from the contact is what cancels it
                        // then.
                        CompleteBribe();
                    }
                }
                // Before starting a bribe, the player must...
                else if (CanPlayerBribeNow()) {

                    // If the player requires to meet a contact first...
                    if (Main.INI.MeetContactToBribe == true) {
                        // If a bribe blip hasn't been created yet, call a contact to meet
                        if ( !Game.Exists(bribeBlip)) {
                            // While the five-second call is pending, further presses do not start
                            // a second call.
                            if ( !bribeCallTimer.isRunning) {
                                CallBribeContact();
                            }
                        }
                        // Otherwise, cancel the bribe by deleting the blip and npc immediately
                        else {
                            // A second bribe-key press while a meeting is marked cancels it.
                            bribeBlip.Delete();
                            if (Game.Exists(bribeContact)) {
                                UnmarkBribeContact();
                            }
                            Main.HUD.ShowMsgAndWait("Bribe cancelled");
                        }
                    }
                    // Otherwise, if the player can bribe right away, start the bribe process
                    else {
                        InitializeBribe();
                    }
                }
            }
            // Display next crime level in menu
            else if (e.Key == Main.INI.NextBribeKey) {
                CycleBribeLevelNext();
            }
            // Display previous crime level in menu
            else if (e.Key == Main.INI.PrevBribeKey) {
                CycleBribeLevelLast();
            }
            // Add a crime for the currently displayed crime level in the bribe menu
            else if (e.Key == Main.INI.AddBribeKey) {
                AddCrimeToBribe();
            }
            // Remove a crime for the currently displayed crime level in the bribe menu
            else if (e.Key == Main.INI.RemoveBribeKey) {
                RemoveCrimeFromBribe();
            }
            // Reset all crimes back to the player's wanted level cops are chasing
            else if (e.Key == Main.INI.ResetBribeKey) {
                ResetBribe();
            }
        }

        // Add crime to bribe menu for the currently displayed crime level
        private void AddCrimeToBribe()
        {
            // Only affect bribe menu under certain conditions
            if ( (Main.Warrant.Crimes[bribeMenuCrimeLevel] == 0) || Main.HUD.IsWaiting) {
                // Nothing left to pay for at this level, or a message is still showing.
                return;
            }

            // User can only add for star level IF they have the money
            if (Game.LocalPlayer.Money >= Main.INI.BribeCost[bribeMenuCrimeLevel]) {
                // Adjust economy
                totalBribeCost += Main.INI.BribeCost[bribeMenuCrimeLevel];
                // Money is taken per crime, which keeps totalBribeCost equal to the sum of
                // Crimes[i] * BribeCost[i].
                Game.LocalPlayer.Money -= Main.INI.BribeCost[bribeMenuCrimeLevel];

                // Move over a crime
                Main.Warrant.Crimes[bribeMenuCrimeLevel] -= 1;
                // Each crime lives in exactly one of the two arrays, so their sum per level stays
                // constant.
                Crimes[bribeMenuCrimeLevel] += 1;

                Main.Warrant.UpdateNotorietyAndRating();
                if (!Main.HUD.IsWaiting) ShowBribe();
            }
        }

        // Remove crime from bribe for currently displayed crime level in the bribe menu
        private void RemoveCrimeFromBribe()
        {
            // Only affect bribe menu under certain conditions
            if ( (Crimes[bribeMenuCrimeLevel] == 0) || Main.HUD.IsWaiting) {
                // Only crimes added in this bribe can be removed.
                return;
            }
            
            // Adjust economy
            totalBribeCost -= Main.INI.BribeCost[bribeMenuCrimeLevel];
            Game.LocalPlayer.Money += Main.INI.BribeCost[bribeMenuCrimeLevel];

            // Move over a crime
            Crimes[bribeMenuCrimeLevel] -= 1;
            Main.Warrant.Crimes[bribeMenuCrimeLevel] += 1;

            Main.Warrant.UpdateNotorietyAndRating();
            if (!Main.HUD.IsWaiting) ShowBribe();
        }

        // Display the previous crime level on the bribe menu
        private void CycleBribeLevelLast()
        {
            // Only cycle star level under certain conditions
            if (Main.HUD.IsWaiting) return;

            // When on first star level, go to the highest star level
            if (bribeMenuCrimeLevel == 0) {
                // Levels wrap around within 0 to 5, matching the six crime levels.
                bribeMenuCrimeLevel = 5;
            }
            else {
                bribeMenuCrimeLevel -= 1;
            }

            if (!Main.HUD.IsWaiting) ShowBribe();
        }

        // Display the next crime level on the bribe menu
        private void CycleBribeLevelNext()
        {
            // Only cycle star level under certain conditions
            if (Main.HUD.IsWaiting) return;

            // When on last star level, go to the lowest star level
            if (bribeMenuCrimeLevel == 5) {
                bribeMenuCrimeLevel = 0;
            }
            else {
                bribeMenuCrimeLevel += 1;
            }

            if (!Main.HUD.IsWaiting) ShowBribe();
        }

        // Initialize the bribe menu and subsequent methods to enable bribe
        private void InitializeBribe()
        {
            Main.PlayerState.Activity = PlayerActivity.Bribing; // Trigger the crime-removal/bribing loop

            if (Game.Exists(bribeContact)) bribeContact.isRequiredForMission = true; // Prevent despawning of the bribe contact

            bribeMenuCrimeLevel = 0;
            // The menu always opens on 1-star crimes with nothing charged.
            totalBribeCost = 0;

            if (!Main.HUD.IsWaiting) ShowBribe();
        }

        // Reset the bribe menu and associated values
        private void ResetBribe()
        {
            // Adjust economy
            Game.LocalPlayer.Money += totalBribeCost;
            totalBribeCost = 0;

            // Return crimes back to normal
            for (int i = 0; i < 6; i++) {
                // Returns every moved crime to the warrant, undoing all additions of this bribe.
                Main.Warrant.Crimes[i] += this.Crimes[i];
                this.Crimes[i] = 0;
            }

            Main.Warrant.UpdateNotorietyAndRating();
        }

        // When leaving the bribe interface from an initialized bribe
        private void CompleteBribe()
        {
            // If player chose any bribe at all, reduce casualties and finish the bribe
            if (totalBribeCost > 0) {
                // Play music track, if applicable
                if (Main.INI.PlayMusic_CrimeRemoved) {
                    Function.Call("TRIGGER_MISSION_COMPLETE_AUDIO", 24);
                }

                // Finish updating Warrant class from user's bribe
                Main.Warrant.UpdateNotorietyAndRating();

                // Prepare to show the player what was paid and what happened
                int notoriety = 0;
                for (int i = 0; i <= 5; i++) {
                    // Must run before the crimes are cleared; for example Crimes {1, 2, 0, 0, 0,
                    // 0} with StarNotoriety {100, 200, ...} gives 100 + 400 = 500 lost.
                    notoriety += (this.Crimes[i] * Main.INI.StarNotoriety[i]);
                    // Clearing here makes the bribe permanent: the crimes stay out of the warrant
                    // and the money is not refunded.
                    this.Crimes[i] = 0;
                }

                // Show bribe complete notification with current notoriety left
                Main.HUD.ShowMsgAndWait("Paid bribe: $" + AddCurrencyCommas(totalBribeCost) + Environment.NewLine
                    + Environment.NewLine + "Notoriety lost: " + notoriety + Environment.NewLine + Environment.NewLine
                    + "Current notoriety: " + Main.HUD.GetNotorietyText(), Main.INI.MsgSeconds * 2);
                // Zeroed only after the message, which prints the amount paid.
                totalBribeCost = 0;

                // If player was bribed while on high alert, refresh player's high alert to get interrogatred sooner
                if ((Main.Chase.HighAlertSecs > 0) && (Main.Warrant.Rating < Main.Chase.HighAlertWantedLevel)) {
                    // Runs only when the bribe dropped the rating below the high-alert wanted
                    // level while high alert is active.
                    Main.Chase.ForceUpdateHighAlert();
                }
            }
            // Otherwise, if the player backed out from a bribe before getting bribed this time...
            else if (Main.INI.MeetContactToBribe == false) {
                // Without a required contact, pressing the key with nothing paid simply closes the
                // menu.
                Main.HUD.ShowMsgAndWait("Bribe cancelled");
            }

            Main.PlayerState.Activity = PlayerActivity.None; // End the crime removal/bribing game loop
        }

        // Exit bribe application immediately in case of death or an arrest
        public void Abort()
        {
            // Only does something if the player view bribe menu
            if (Main.PlayerState.Activity == PlayerActivity.Bribing) {
                // Refunds the money and returns crimes before the activity ends, so an abort never
                // keeps a partial bribe.
                ResetBribe();
                Main.PlayerState.Activity = PlayerActivity.None; // End the crime removal/bribing game loop
            }

            // Remove any leftover blip or npc left over
            if (Game.Exists(bribeBlip)) bribeBlip.Delete();
            // The contact is released even when no bribe was open.
            if (Game.Exists(bribeContact)) UnmarkBribeContact();
        }

        // Prevent players from bribing in certain situations
        private bool CanPlayerBribeNow()
        {
            // Can't bribe while being chased by police
            if (Game.LocalPlayer.WantedLevel > 0) {
                Main.HUD.ShowMsgAndWait("Can't bribe during pursuit");
                return false;
            }
            // Can't bribe while being questioned by police
            else if (Main.CopMgr.InterrogationInProgress) {
                Main.HUD.ShowMsgAndWait("Can't bribe during interrogation");
                return false;
            }
            // If player doesn't have a crime, they can't bribe
            else if (Main.Warrant.Notoriety == 0) {
                Main.HUD.ShowMsgAndWait("No active arrest warrant");
                return false;
            }
            // Finally, if player doesn't have the money to bribe, they can't bribe
            else {
                int starLevel = 0;
                int bribeCost = 0;
                // Picks the lowest star level that has crimes; the player needs money for one
                // crime of that level. Example: cost 5,000 with $2,000 on hand gives "Need $3,000
                // more for a 2-star bribe".
                for (int i = 0; i < 6; i++) {
                    if (Main.Warrant.Crimes[i] > 0) {
                        starLevel = i + 1;
                        bribeCost = Main.INI.BribeCost[i];
                        break;
                    }
                }

                if (Game.LocalPlayer.Money < bribeCost) {
                    Main.HUD.ShowMsgAndWait("Need $" + AddCurrencyCommas(bribeCost - Game.LocalPlayer.Money) + " more for a " + starLevel + "-star bribe");
                    return false;
                }
            }

            return true;
        }

        // Call a bribe contact to come to the meeting point
        private void CallBribeContact()
        {
            // If the bribe contact still exists, go to him instead of calling him
            if (Game.Exists(bribeContact) && bribeContact.isRequiredForMission) {
                Main.HUD.ShowMsgAndWait("Bribe location marked");
                MarkBribeLocation();
            }
            // Otherwise, the contact leaves (or the player is visiting her contact back-to-back, lol)
            else {
                // Start sequence by calling bribe contact
                Main.PlayerPed.Task.UseMobilePhone();
                Main.HUD.ShowMsgAndWait("Calling contact for bribery...");
                bribeCallTimer.Start();
            }
        }

        // After calling the contact, pick a location from 10 spots
        private void bribeCallTimer_Tick(object sender, EventArgs e)
        {
            // The handler checks elapsed time itself and stops the timer after one pass, so each
            // call marks exactly one location.
            if (bribeCallTimer.ElapsedTime >= bribeCallTimer.Interval) {
                // Mark one of 10 available locations
                ChooseBribeLocation();

                // Use contact response as a hint for supposedly paying less
                string contactResponse = ChooseBribeContactResponse();

                // Tell player that they are meeting their contact in a (marked) location
                Main.HUD.ShowMsgAndWait( "\"" + contactResponse + " Meet me " + GetBribeLocationName() + ".\"");
                MarkBribeLocation();

                // After, hang up, stop phone from ringing again
                Main.PlayerPed.Task.PutAwayMobilePhone();
                bribeCallTimer.Stop();
            }
        }

        // Contact randomly talks relating to how much they can bribe (can lead to discount)
        private string ChooseBribeContactResponse()
        {
            // Low wanted level players are convinced its a breeze and they have a better chance getting a real discount
            if (Main.Warrant.Rating < 3) {
                // The chosen line only changes the wording of the message; the cost comes from
                // BribeCost alone.
                int randomInt = Helpers.GetRandomNum(1, 5);
                switch (randomInt) {
                    case 1: return "Sure, I can help.";
                    case 2: return "No problem.";
                    case 3: return "You're in luck.";
                    case 4: return "You have the cash?";
                    case 5: return "I think I can help.";
                    default: return "CRITICAL ERROR. GOODBYE WORLD.";
                }
            }
            // High wanted level players are told the truth (not really, but their dialog reflects this)
            else {
                int randomInt = Helpers.GetRandomNum(1, 5);
                switch (randomInt) {
                    case 1: return "I'll do what I can.";
                    case 2: return "I know a guy...";
                    case 3: return "You're in luck.";
                    case 4: return "You have the cash?";
                    case 5: return "I think I can help.";
                    default: return "CRITICAL ERROR. GOODBYE WORLD.";
                }
            }
        }

        // Get random bribe location and mark the blip on the map
        private void ChooseBribeLocation()
        {
            // Game progress decides how many locations are available
            int gameProgress = Game.GetIntegerStatistic(IntegerStatistic.IslandsUnlocked);

            // Each step of progress unlocks more locations
            int maxLocationIndex = 0;
            // Any progress value other than 0 to 3 leaves the maximum at 0, so only location 0 can
            // be picked.
            if (gameProgress == 0) {
                maxLocationIndex = 2;
            }
            else if (gameProgress == 1) {
                maxLocationIndex = 4;
            }
            else if (gameProgress == 2) {
                maxLocationIndex = 8;
            }
            else if (gameProgress == 3) {
                maxLocationIndex = 9;
            }
            // Every index chosen here must have an entry in GetBribeCoordinate,
            // GetBribeContactHeading and GetBribeLocationName, which are matched by index.
            bribeLocationIndex = Helpers.GetRandomNum(0, maxLocationIndex);
        }

        // Mark the bribe destination on the map
        private void MarkBribeLocation()
        {
            // The contact is later spawned at this same coordinate, so blip and contact share one
            // location.
            bribeBlip = Blip.AddBlip(GetBribeCoordinate());
            bribeBlip.Icon = BlipIcon.Building_PoliceStation;
            bribeBlip.Scale = 1.4f;
            bribeBlip.Name = "Bribe Meeting";
            bribeBlip.Display = BlipDisplay.MapOnly;
        }

        // Create cop npc that the player is contacting for bribery
        private void CreateBribeContact()
        {
            bribeContact = World.CreatePed(new Model(1530937394), GetBribeCoordinate());
            // Short wait before checking the ped exists; the blip and weapon are set up only if it
            // does.
            Game.WaitInCurrentScript(10);
            
            if (Game.Exists(bribeContact)) {
                bribeContact.Heading = GetBribeContactHeading();
                bribeContact.Weapons.DesertEagle.Ammo = 18; // NOTE: possibe bug where weapon doesn't equip due to ' lvm_createlocalped not running' error, so set ammo here
                bribeContactBlip = Blip.AddBlip(bribeContact);
                bribeContactBlip.Color = BlipColor.Blue;
                bribeContactBlip.Name = "Bribe Meeting";
                bribeContactBlip.Display = BlipDisplay.ArmorAndBlipOnly;
            }
        }

        // Delete cop npc
        private void UnmarkBribeContact()
        {
            // Callers check that the contact exists first; the contact blip is created only
            // alongside a contact that existed.
            bribeContactBlip.Delete();
            bribeContact.NoLongerNeeded();
            // Nulling the field makes Game.Exists return false, which lets ManageContactAndBlip
            // spawn a fresh contact later.
            bribeContact = null;
        }

        // Spawn cop npc when player is near bribe blip or despawn npc when player is far away from bribe blip
        private void ManageContactAndBlip()
        {
            // Spawn cop npc when player is near bribe blip
            if (Game.Exists(bribeBlip) && !Game.Exists(bribeContact)) {
                // Spawns within 100 units of the blip; returning lets the contact logic run on the
                // next update with the new ped.
                if (Main.PlayerPed.Position.DistanceTo(bribeBlip.Position) < 100) {
                    CreateBribeContact();
                    return;
                }
            }

            // Despawn cop npc when player is far away from bribe blip
            if (Game.Exists(bribeContact)) {
                // If the dude is dead, delete dude and blip
                if (!bribeContact.isAliveAndWell) {
                    UnmarkBribeContact();
                    if (Game.Exists(bribeBlip)) bribeBlip.Delete();
                }
                else if (bribeContact.isRagdoll) {
                    // No movement or bribe logic runs while the contact is ragdolling.
                    return;
                }
                else {
                    // If the dude is not close to the blip, move dude to the blip
                    Vector3 bribeCoord = GetBribeCoordinate();
                    float contactToGoal = bribeContact.Position.DistanceTo(bribeCoord);
                    // Despite its name, this measures player to bribe coordinate, not player to
                    // contact; once the contact is within 1 unit of the spot the two are nearly
                    // equal.
                    float playerToContact = Main.PlayerPed.Position.DistanceTo(bribeCoord);
                    if (contactToGoal > 1) {
                        // Reissued on every update until the contact stands within 1 unit of the
                        // bribe coordinate, so a contact pushed off the spot walks back.
                        Function.Call("TASK_FOLLOW_NAV_MESH_TO_COORD_NO_STOP", bribeContact, bribeCoord.X, bribeCoord.Y, bribeCoord.Z, 2, -2.0, 1.0);
                    }
                    // If the dude is close to the player, turn to the player
                    else if (playerToContact < 3) {
                        // Dude stops in his tracks and the player may start a bribe from here
                        if (Main.PlayerState.Activity == PlayerActivity.Bribing) {
                            bribeContact.Task.TurnTo(Main.PlayerPed);
                        }
                        // Enable player to finally start bribing
                        else if (!Main.HUD.IsWaiting && CanPlayerBribeNow()) {
                            // The blip is removed once the bribe starts; Update keeps running for
                            // the contact alone.
                            if (Game.Exists(bribeBlip)) bribeBlip.Delete();
                            InitializeBribe();
                        }
                    }
                    // The player left the bribe contact, so cancel the bribe (the dude will despawn at 100 meters)
                    else {
                        if (Main.PlayerState.Activity == PlayerActivity.Bribing) {
                            // Leaving the 3-unit range mid-bribe refunds the money and returns
                            // every moved crime.
                            ResetBribe();
                            Main.Warrant.UpdateNotorietyAndRating();
                            Main.HUD.ShowMsgAndWait("Bribe cancelled");
                            Main.PlayerState.Activity = PlayerActivity.None; // End the crime removal/bribing game loop
                        }
                        // Despawn contact when player is at or beyond 100 meters
                        else if (playerToContact > 100) {
                            // Outside a bribe, the contact stays until the player is more than 100
                            // units away.
                            UnmarkBribeContact();
                        }
                    }
                }
            }
        }

        // Get the coordinate of the bribe destination
        private Vector3 GetBribeCoordinate()
        {
            switch (bribeLocationIndex) {
                case 0: return new Vector3(1168.553f, 1085.212f, 14.39708f); // Steinway pier, near land
                case 1: return new Vector3(1010.836f, -592.9299f, 14.22438f); // Firefly island, near land
                case 2: return new Vector3(1808.374f, 837.4138f, 16.60902f); // Meadows park, Dukes
                case 3: return new Vector3(393.0649f, 1702.794f, 15.99063f); // By Dun Warchon tower, Fortside
                case 4: return new Vector3(1173.141f, 1395.692f, 16.99154f); // Weasel entrance, Ferrari plant, Bohan
                case 5: return new Vector3(-240.4627f, 691.3431f, 3.447501f); // Park by Middle Park East Station
                case 6: return new Vector3(-486.3469f, -111.2581f, 7.891403f); // Alley by BONGOZ
                case 7: return new Vector3(260.6576f, -411.4785f, 3.118729f); // Skatepark, Broker Bridge
                case 8: return new Vector3(483.8389f, -76.37617f, 9.255596f); // Grotti garages, Colony island
                case 9: return new Vector3(-1727.272f, 688.0197f, 31.17276f); // Berchem, Alderney
                // Fallback for an index outside 0 to 9: a point 4 units above the player.
                default: return Main.PlayerPed.GetOffsetPosition(new Vector3(0.0f, 0.0f, 4.0f));
            }
        }

        // Get the heading to set the bribe contact to
        private float GetBribeContactHeading()
        {
            switch (bribeLocationIndex) {
                case 0: return 264.8942f;
                case 1: return 180.7944f;
                case 2: return 251.7866f;
                // Headings are in degrees and line up with the coordinates in GetBribeCoordinate.
                case 3: return 357.1862f;
                case 4: return 297.4139f;
                case 5: return 359.6117f;
                case 6: return 353.3936f;
                case 7: return 357.8849f;
                case 8: return 285.6124f;
                case 9: return 264.3281f;
                default: return 0.0f;
            }
        }

        // Get the bribe location name for the contact to tell the player
        private string GetBribeLocationName()
        {
            switch (bribeLocationIndex) {
                case 0: return "at the Steinway pier";
                case 1: return "at Firefly Island";
                case 2: return "in Meadows Park, Dukes";
                case 3: return "in Fortside, Bohan";
                case 4: return "in Industrial, Bohan";
                case 5: return "in Middle Park";
                case 6: return "in the Meat Quarter";
                case 7: return "at Broker Bridge skatepark";
                case 8: return "on Colony Island";
                case 9: return "in Berchem, Alderney";
                default: return "IN OBLIVION";
            }
        }

        // Show bribe menu
        private void ShowBribe()
        {
            int bribeFee = Main.INI.BribeCost[bribeMenuCrimeLevel];

            // Ex. "6-star crimes: 2"
            string text = (bribeMenuCrimeLevel + 1) + "-star crimes: " + (Main.Warrant.Crimes[bribeMenuCrimeLevel] + this.Crimes[bribeMenuCrimeLevel]);
            // Ex. "6-star crimes: 2  [ 1 after bribe ]" where bribed 1 time
            if (this.Crimes[bribeMenuCrimeLevel] > 0) {
                text += "  [ " + Main.Warrant.Crimes[bribeMenuCrimeLevel] + " after bribe ]";
            }

            text += Environment.NewLine +
                "(worth " + Main.INI.StarNotoriety[bribeMenuCrimeLevel] + " notoriety, $" + ShortenCurrencyString(bribeFee) + " each)" + Environment.NewLine + Environment.NewLine +
                "Bribe: $" + AddCurrencyCommas(totalBribeCost) + Environment.NewLine + Environment.NewLine;

            // Ex. "6-star crimes: 15 (1)
            //      (worth 600 notoriety each)
            //
            //      Bribe: $5,000
            //
            //      Notoriety after bribe: 42,230
            Game.DisplayText(text + "Notoriety after bribe: " + Main.HUD.GetNotorietyText(), Main.INTERVAL * 2);
        }

        // Display large dollar financial amounts in a simpler manner
        // NOTE: Rounding at these certain numbers help display more accurate dollar amounts
        private string ShortenCurrencyString(int dollars)
        {
            // Billions
            if (dollars >= 995000000) {
                // Subtracting 0.006 before rounding keeps amounts just under a billion from
                // showing as 1b; 999,999,999 gives 0.994, shown as "0.99b".
                return Math.Round((dollars / 1000000000.0f) - 0.006, 2).ToString() + "b";
            }
            // Millions
            else if (dollars >= 1000000) {
                return Math.Round(dollars / 1000000.0f, 2).ToString() + "m";
            }
            // Under 1,000,000 -> 995,000
            else if (dollars >= 995000) {
                // Same adjustment for amounts below a million; 999,999 gives 0.993999, shown as
                // "0.99m" rather than "1m".
                return Math.Round((dollars / 1000000.0f) - 0.006, 2).ToString() + "m";
            }
            // Thousands
            else if (dollars >= 1000) {
                // Example: 5,000 gives "5k" and 12,345 gives "12.35k"; the decimal separator
                // follows the current culture.
                return Math.Round(dollars / 1000.0f, 2).ToString() + "k";
            }
            // Under 1,000 gets whatever the number is
            else {
                return dollars.ToString();
            }
        }

        // Add commas to large numeric dollar amounts
        private string AddCurrencyCommas(int dollars)
        {
            // N0 uses the current culture's group separator; 1234567 gives "1,234,567" under
            // en-US.
            return dollars.ToString("N0");
        }
    }
}
