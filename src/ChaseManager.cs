/*
 * Tracks one police pursuit at a time and turns what cops see during it into pending crimes, high
 * alerts and end-of-chase outcomes. Update is the per-tick entry point: it reads the game's wanted
 * level and routes to the in-progress, end or idle handler. Start, GiveStars, AddCopID and the
 * surrender key handlers are called from outside to begin chases or report identifications. Crimes
 * holds pending crimes per star level until TransferCrimesToWarrant moves them into the warrant.
 * High-alert state (level, remaining seconds, saved identification count) outlives a chase's end
 * and is counted down by the idle handler, so ResumePrevious can restore it later.
 */
using System.Linq;
using GTA;
using GTA.Native;

namespace ArrestWarrant
{
    public class ChaseManager
    {
        /// <summary>
        /// Copy of NumCopsIdentified taken when a high alert starts, restored by ResumePrevious.
        /// </summary>
        private int highAlertNumCopsIDed;
        /// <summary>
        /// Consecutive in-progress updates with greyed-out stars; reset on any update where the
        /// stars are not grey, and on chase start.
        /// </summary>
        private int grayStarsTicks;
        /// <summary>
        /// Set once the surrender arrest has been triggered so the cop scan in
        /// HandleChaseInProgress does not repeat it; cleared only at chase start.
        /// </summary>
        private bool isWaitingForArrest;

        public bool InProgress { get; private set; }
        public int[] Crimes { get; private set; }
        public int NumCopsIdentified { get; private set; }
        public int IDedWantedLevel { get; private set; }
        public int PeakWantedLevel { get; private set; }
        public int HighAlertWantedLevel { get; private set; }
        public int HighAlertSecs { get; private set; }

        public ChaseManager()
        {
            // One slot per star level 1 to 6, indexed by level minus one.
            Crimes = new int[6];
            InProgress = false;
        }

        public void Update()
        {
            // Respraying the car while seated drops any pending high alert.
            if (Main.PlayerPed.isSittingInVehicle() && Main.PlayerState.Activity == PlayerActivity.Respraying)
            {
                Main.Chase.CancelHighAlert();
            }

            // Any stars mean a chase is running; zero stars with InProgress still set means the
            // chase just ended. That end pass runs exactly once, because HandleChaseEnd clears
            // InProgress.
            if (Game.LocalPlayer.WantedLevel > 0)
            {
                HandleChaseInProgress();
            }
            else if (InProgress)
            {
                HandleChaseEnd();
            }
            else  // when not in or starting chase
            {
                HandleChaseNotStarted();
            }
        }

        public void Start()
        {
            HandleChaseStart();
        }

        /// <summary>
        /// Does nothing while the player cannot control the character; otherwise sets the stars and
        /// runs the same start routine as Start, which resets the peak and chase counters.
        /// </summary>
        public void GiveStars(int numberOfStars)
        {
            if (Game.LocalPlayer.CanControlCharacter)
            {
                Game.LocalPlayer.WantedLevel = numberOfStars;
                HandleChaseStart();
            }
        }

        public void GiveStarsFromWarrant()
        {
            // The peak is set before the wanted level, so the next in-progress update sees no rise
            // and does not voice a backup call again. While surrendering only the peak is raised
            // and the surrender wanted level stays.
            PeakWantedLevel = Main.Warrant.Rating;
            if (Main.PlayerState.Activity != PlayerActivity.Surrendering)
            {
                Game.LocalPlayer.WantedLevel = PeakWantedLevel;
            }
        }

        public void AddCopID()
        {
            // Keeps the generic new-crime notification from repeating the past-crime one shown
            // just below.
            bool justDisplayedCrimeSpottedNotification = false;
            NumCopsIdentified++;

            // Recognition raises the chase to the warrant's rating only if the rating beats the
            // current peak and meets the face-recognition threshold. Example: rating 3, threshold
            // 2, peak 1 shows "past 3-star crime" and sets a 3-star wanted level.
            if (PeakWantedLevel < Main.Warrant.Rating
                && Main.Warrant.Rating >= Main.INI.StarsToRecognizeFace)
            {
                if (Main.INI.ShowMsg_Identified)
                {
                    Main.HUD.ShowIDNotification("past " + Main.Warrant.Rating + "-star crime");
                    justDisplayedCrimeSpottedNotification = true;
                }
                GiveStarsFromWarrant();
            }

            // New IDed level?
            if (IDedWantedLevel < PeakWantedLevel)
            {
                IDedWantedLevel = PeakWantedLevel;

                // If a high alert is running at this same level, identification means the earlier
                // pursuit has resumed, so the method returns without counting a new crime.
                if (HighAlertSecs > 0 && PeakWantedLevel == HighAlertWantedLevel)
                {
                    if (Main.PlayerState.Activity != PlayerActivity.Surrendering)
                    {
                        ResumePrevious();
                    }
                    return;
                }

                // PeakWantedLevel is at least 1 here, because IDedWantedLevel is never negative
                // and is below it.
                Crimes[PeakWantedLevel - 1]++;
                if (!justDisplayedCrimeSpottedNotification
                    && Main.INI.ShowMsg_Identified)
                {
                    Main.HUD.ShowIDNotification("new " + PeakWantedLevel + "-star crime");
                }

                // The vehicle's recorded level is only ever raised here, never lowered.
                if (Main.PlayerState.WantedVehicle)
                {
                    int wantedLevel = Main.Warrant.GetVehicleWantedLevel(Main.PlayerVehicle);
                    if (PeakWantedLevel > wantedLevel)
                    {
                        Main.Warrant.SetVehicleWantedLevel(Main.PlayerVehicle, PeakWantedLevel);
                    }
                }
            }
        }

        /// <summary>
        /// Counts a crime at the given level (1 to 6) without touching the warrant; it reaches the
        /// warrant only through TransferCrimesToWarrant.
        /// </summary>
        public void AddCrime(int starLevel)
        {
            Crimes[starLevel - 1]++;
            if (Main.INI.ShowMsg_Identified)
            {
                Main.HUD.ShowIDNotification("new " + starLevel + "-star crime");
            }
        }

        public void ClearCrimes()
        {
            for (int i = 0; i < 6; i++)
            {
                Crimes[i] = 0;
            }
        }

        /// <summary>
        /// True when any star level has a pending crime.
        /// </summary>
        private bool HasNewCrimeBeenSpottedInChase()
        {
            for (int i = 0; i < 6; i++)
            {
                if (Crimes[i] > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public void TransferCrimesToWarrant()
        {
            int newCrimesCount = 0;
            // Calls Warrant.AddCrime with the zero-based slot index once per counted crime, then
            // zeroes the slot, so a second call adds nothing. Example: Crimes {0,2,0,1,0,0} gives
            // three calls (index 1 twice, index 3 once) and the message "3 crimes added to
            // warrant."
            for (int star = 0; star < 6; star++)
            {
                for (int i = 0; i < Crimes[star]; i++)
                {
                    Main.Warrant.AddCrime(star);
                    newCrimesCount++;
                }
                Crimes[star] = 0;
            }

            if (newCrimesCount > 0)
            {
                if (Main.INI.PlayMusic_CrimeAdded)
                {
                    Function.Call("TRIGGER_MISSION_COMPLETE_AUDIO", 35);
                }
                if (Main.INI.ShowMsg_CrimeAdded)
                {
                    Main.HUD.ShowWarrantStars(false);
                    Main.HUD.ShowMsgAndWait(newCrimesCount + " crime" + (newCrimesCount == 1 ? "" : "s") + " added to warrant.");
                }
            }
        }

        public void ResumePrevious()
        {
            // Restores the count saved by TriggerHighAlert and gives stars only if none are
            // active, so a running chase is not restarted.
            NumCopsIdentified = highAlertNumCopsIDed;
            if (Game.LocalPlayer.WantedLevel == 0)
            {
                GiveStars(HighAlertWantedLevel);
            }
            if (Main.INI.WarrantStars_ShowWhileIDed || Main.INI.ShowMsg_Identified)
            {
                Main.HUD.ShowMsgAndWait(PeakWantedLevel + "-star pursuit resumed");
            }
        }

        private void TriggerHighAlert(int level)  // don't modify PeakWantedLevel in this method- needed to reset after restart (in particular escapes).
        {
            HighAlertWantedLevel = level;
            // Example: level 3 with HighAlert_SecsPerStar 20 gives 60, counted down by one per
            // idle update. A zero level or zero per-star setting gives 0, which leaves no high
            // alert and skips the snapshot.
            HighAlertSecs = HighAlertWantedLevel * Main.INI.HighAlert_SecsPerStar;
            if (HighAlertSecs > 0)
            {
                highAlertNumCopsIDed = NumCopsIdentified;
                Main.HUD.FlashStars(220, 0);
            }
        }

        /// <summary>
        /// Re-bases the high alert on the current warrant rating and can only shorten the remaining
        /// time. Example: rating 1, 20 per star, 50 left becomes 20; 10 left stays 10.
        /// </summary>
        public void ForceUpdateHighAlert()
        {
            HighAlertWantedLevel = Main.Warrant.Rating;
            if (HighAlertSecs > HighAlertWantedLevel * Main.INI.HighAlert_SecsPerStar)
            {
                HighAlertSecs = HighAlertWantedLevel * Main.INI.HighAlert_SecsPerStar;
            }
        }

        public void CancelHighAlert()
        {
            HighAlertWantedLevel = HighAlertSecs = 0;
        }

        private void MakeNearestCopCallBackup()
{
    // i is shared by both loops: the first finds the first existing cop not in ragdoll, the second
    // continues from that index looking for a closer one. With none found no speech is played.
    int i;
    Cop nearestCop = null;
    for (i = 0; i < Main.CopMgr.Cops.Count; i++)
    {
        if (Game.Exists(Main.CopMgr.Cops[i].Ped) && !Main.CopMgr.Cops[i].Ped.isRagdoll)
        {
            nearestCop = Main.CopMgr.Cops[i];
            break;
        }
    }
    if (nearestCop == null) { return; }

    for (; i < Main.CopMgr.Cops.Count; i++)
    {
        Cop cop = Main.CopMgr.Cops[i];
        if (Game.Exists(cop.Ped) && nearestCop.Distance > cop.Distance && !cop.Ped.isRagdoll)
        {
            nearestCop = cop;
        }
    }
    
    // Levels 4 and above, and any level outside 1 to 3, use the level-5 line.
    switch (PeakWantedLevel)
    {
        case 1: nearestCop.Ped.SayAmbientSpeech("WANTED_LEVEL_INC_TO_1"); break;
        case 2: nearestCop.Ped.SayAmbientSpeech("REQUEST_BACKUP"); break;
        case 3: nearestCop.Ped.SayAmbientSpeech("WANTED_LEVEL_INC_TO_3"); break;
        default: nearestCop.Ped.SayAmbientSpeech("WANTED_LEVEL_INC_TO_5"); break;
    }
}

        private void HandleChaseNotStarted()
        {
            if (Main.INI.PreventCopDeletion)
            {
                Main.CopMgr.MarkCopsRequired();
            }

            // A death noticed outside a chase updates the stored count and cancels the high alert;
            // deaths during a chase go through HandleChaseEnd instead.
            if (Main.PlayerState.TimesDied < PlayerState.GetTimesDied())
            {
                Main.PlayerState.UpdateDeaths();
                Main.Chase.CancelHighAlert();
            }

            if (Main.INI.GunsAreIllegal)
            {
                Main.CopMgr.CheckHaveCopsSpotted(SpotType.Weapon);
            }

            if (Main.PlayerState.WantedVehicle)
            {
                Main.CopMgr.CheckHaveCopsSpotted(SpotType.Vehicle);
            }

            // Counts the high alert down once per idle update, flashing the stars each time;
            // reaching 0 also clears its level so a later AddCopID cannot match it.
            if (HighAlertSecs > 0)
            {
                HighAlertSecs--;
                Main.HUD.FlashStars(220, 0);
                if (HighAlertSecs == 0)
                {
                    HighAlertWantedLevel = 0;
                }
                if (Main.INI.WarrantStars_ShowDuringHighAlert)
                {
                    Main.HUD.ShowWarrantStars(true);
                }
            }
        }

        private void HandleChaseStart()
        {
            InProgress = true;
            // The peak starts at the level the chase began with; HandleChaseInProgress raises it
            // but never lowers it.
            PeakWantedLevel = Game.LocalPlayer.WantedLevel;

            grayStarsTicks = 0;
            isWaitingForArrest = false;
            // Stores the current death and arrest totals so HandleChaseEnd can compare them with
            // the game's counts to tell how the chase ended.
            Main.PlayerState.UpdateDeaths();
            Main.PlayerState.UpdateArrests();
            Main.CopMgr.AbortInterrogation();

            MakeNearestCopCallBackup();
            
            // Reset cops detected in investigation
            foreach (Cop cop in Main.CopMgr.Cops)
            {
                cop.Reset();
                cop.Alert.ResetForChaseStart();
            }

            // A chase starting at 4 or more stars makes every tracked cop spot the player's face,
            // unless the warrant is already at 4 or more or the drawable check on component 1 sets
            // maskOrBalaclava.
            if (Game.LocalPlayer.WantedLevel >= 4 && Main.Warrant.Rating < 4)
            {
                int variation = Function.Call<int>("GET_CHAR_DRAWABLE_VARIATION", Main.PlayerPed, 1);
                bool maskOrBalaclava = (variation == 14);

                if (!maskOrBalaclava)
                {
                    foreach (Cop cop in Main.CopMgr.Cops)
                    {
                        cop.SpotPlayer(SpotType.Face);
                    }
                }
            }
        }

        private void HandleChaseInProgress()
        {
            if (NumCopsIdentified > 0)
            {
                Main.HUD.FlashStars(0, 200);
                if (Main.INI.WarrantStars_ShowWhileIDed)
                {
                    Main.HUD.ShowWarrantStars(false);
                }
            }
            if (Main.INI.WarrantStars_ShowDuringChase)
            {
                    Main.HUD.ShowWarrantStars(false);
            }

            // Stars that stay grey long enough are cleared. Example: GrayStarsSecs 5 at 2 stars
            // clears the wanted level after 10 grey updates; any non-grey update restarts the
            // count.
            if (grayStarsTicks >= Main.INI.GrayStarsSecs * Game.LocalPlayer.WantedLevel)
            {
                Game.LocalPlayer.WantedLevel = 0;
            }
            else if (Function.Call<bool>("PLAYER_HAS_GREYED_OUT_STARS", Game.LocalPlayer))
            {
                grayStarsTicks++;

                if (Main.INI.ShowMsg_GrayStarsCountdown)
                {
                    Main.HUD.ShowGrayStarsCountdown(grayStarsTicks);
                }
            }
            else
            {
                grayStarsTicks = 0;
            }

            // Arrest if surrendering
            if (Main.PlayerState.Activity == PlayerActivity.Surrendering
                && !isWaitingForArrest)
            {
                // The first cop within 4 units who can see the surrendering player triggers the
                // arrest.
                foreach(Cop cop in Main.CopMgr.Cops)
                {
                    if (cop.Distance < 4.0f
                        && cop.CanSeePlayer)
                    {
                        // Blocks further attempts at looping
                        isWaitingForArrest = true;
                        Main.PlayerPed.Task.ClearAllImmediately();
                        Game.WaitInCurrentScript(1);

                        // Trigger arrest
                        Main.PlayerPed.SayAmbientSpeech("ARREST");
                        break;
                    }
            }
            }

            #region Update pursuit level

            // A rising wanted level raises the peak and makes the nearest cop voice the matching
            // backup line.
            if (PeakWantedLevel < Game.LocalPlayer.WantedLevel)
            {
                PeakWantedLevel = Game.LocalPlayer.WantedLevel;
                MakeNearestCopCallBackup();
            }

            // Instant arrest warrant update for newly-spotted crimes.
            if (Main.INI.NewStarsInstantID
                && IDedWantedLevel > 0
                && PeakWantedLevel > IDedWantedLevel)
            {
                // Requires an earlier identification in this chase; without one, new stars wait
                // for a cop to see the player.
                IDedWantedLevel = PeakWantedLevel;
                AddCrime(PeakWantedLevel);

                if (Main.PlayerState.WantedVehicle)
                {
                    Main.Warrant.SetVehicleWantedLevel(Main.PlayerVehicle, PeakWantedLevel);
                }
            }

            #endregion

            #region Check & update spot status of cops & update IDs

            // Check cops' IDs, initiate interrogations
            Main.CopMgr.CheckHaveCopsSpotted(SpotType.Face);
            // Face and vehicle spotting are checked for every tracked cop on each chase update.
            Main.CopMgr.CheckHaveCopsSpotted(SpotType.Vehicle);

            foreach (Cop cop in Main.CopMgr.Cops)
            {
                // Remove blip
                if (cop.Alert.Indicator != null)
                {
                    // Alert indicators are removed for every cop during a chase; CopManager only
                    // refreshes them when there are no stars.
                    cop.Alert.Indicator.Delete();
                }
                if (Game.Exists(cop.Ped) && cop.HasIdentified) 
                {
                    if (cop.Ped.isDead)
                    {
                        // Clearing the cop's identified flag keeps this death from being counted
                        // again on later updates.
                        cop.ForceSetHasIdentified(false);

                        // If ID'ed cop dies, game forgets crimes
                        if (NumCopsIdentified > 0) { NumCopsIdentified--; }
                        // When the last identifying cop dies, pending crimes and the identified
                        // level are dropped.
                        if (NumCopsIdentified == 0) 
                        { 
                            ClearCrimes();
                            IDedWantedLevel = 0;
                            // experimental:
                            if (Main.INI.ShowMsg_Identified)
                            {
                                Main.HUD.ShowMsgAndWait("No longer identified");
                            }
                        }
                    }

                    // New crime recognized?
                    else if (cop.CanSeePlayer 
                        && PeakWantedLevel > IDedWantedLevel)
                    {
                        // A living identifying cop who sees the player records the rise as one
                        // crime at the new peak.
                        IDedWantedLevel = PeakWantedLevel;
                        Crimes[PeakWantedLevel - 1]++;
                        if (Main.INI.ShowMsg_Identified)
                        {
                            Main.HUD.ShowIDNotification("new " + PeakWantedLevel + "-star crime");
                        }

                        if (Main.PlayerState.WantedVehicle)
                        {
                            Main.Warrant.SetVehicleWantedLevel(Main.PlayerVehicle, PeakWantedLevel);
                        }
                    }
                }
            }

            #endregion
        }

        private void HandleChaseEnd()
        {
            // Outcome order matters: a ticket is checked first, then a rise in the game's arrest
            // count, then deaths, and anything else counts as an escape.
            if (Main.PlayerState.Activity == PlayerActivity.BeingTicketed)
            {
                Main.PlayerPed.CancelAmbientSpeech();
                Main.PlayerPed.SayAmbientSpeech("GENERIC_CURSE");
                Game.DisplayText("Paying fine...");
                // Waits, clears the whole warrant as the fine, then blocks until control returns
                // before resetting cops and stars.
                Game.WaitInCurrentScript(1500);

                Main.Warrant.Clear();
                while (!Game.LocalPlayer.CanControlCharacter)
                {
                    Game.WaitInCurrentScript(5);
                }

                foreach (Cop cop in Main.CopMgr.Cops)
                {
                    cop.ResetForTicket();
                }
                Game.LocalPlayer.WantedLevel = 0;
            }
            else if (Main.PlayerState.TimesArrested < PlayerState.GetTimesArrested())
            {
                HandlePlayerArrested();
            }
            else if (Main.PlayerState.TimesDied < PlayerState.GetTimesDied())
            {
                HandlePlayerDiedInChase();
            }
            else
            {
                HandlePlayerEscaped();
            }

            // High-alert fields are kept, so a high alert set by the death or escape handler lives
            // on into the idle countdown.
            InProgress = false;
            PeakWantedLevel = IDedWantedLevel = NumCopsIdentified = 0;
            ClearCrimes();
            Main.PlayerState.Activity = PlayerActivity.None;
        }

        private void HandlePlayerArrested()
        {
            // Blocks the script until the player regains control after the arrest sequence.
            while (!Game.LocalPlayer.CanControlCharacter)
            {
                Game.WaitInCurrentScript(100);
            }
            if (Main.INI.OnArrest_ClearWarrant)
            {
                Main.Warrant.Clear();
                Main.CopMgr.Clear();
            }
        }

        private void HandlePlayerDiedInChase()
        {
            while (!Game.LocalPlayer.CanControlCharacter)
            {
                Game.WaitInCurrentScript(100);
            }

            // When the warrant is kept, pending crimes go to it and a high alert starts only if
            // the drawable check on component 1 matches the value HandleChaseStart treats as
            // maskOrBalaclava.
            if (Main.INI.OnChaseDeath_ClearWarrant)
            {
                Main.Warrant.Clear();
                Main.CopMgr.Clear();
            }
            else 
            if (Function.Call<int>("GET_CHAR_DRAWABLE_VARIATION", Main.PlayerPed, 1) == 14)
            {
                // If not in high-alert chase, transfer crimes during chase to warrant
                // (High-alert chases delay the warrant update)
                if (Main.INI.OnChaseDeath_AddCrimes
                    && HighAlertSecs == 0)
                {
                    if (!HasNewCrimeBeenSpottedInChase())  // player already died before chase started, perhaps
                    {
                        // Ensures the chase's peak level is recorded as at least one crime.
                        AddCrime(PeakWantedLevel);
                    }
                    TransferCrimesToWarrant();  // adds all pending (existing or just-added) crimes
                }

                if (Main.INI.OnChaseDeath_HighAlert)
                {
                    Main.PlayerState.UpdateDeaths();  // if delaying update, make sure it's up to date
                    TriggerHighAlert(PeakWantedLevel);  // resets chase stats when high alert is cancelled/expires
                }
            }
            // Runs after either branch above.
            if (Main.INI.OnChaseDeath_ConfiscateWeapons)
            {
                Main.PlayerPed.Weapons.RemoveAll();
            }
        }

        private void HandlePlayerEscaped()
        {
            // Trigger/update high-alert
            int highAlert = HighAlertWantedLevel;
            // With identifications, pending crimes go to the warrant and the identified level is
            // used. Without them the level rises to the peak unless HighAlert_OnlyIfIdentified is
            // set. Example: peak 4, previous level 2, nobody identified gives 4, or 2 with its
            // timer restarted by TriggerHighAlert.
            if (NumCopsIdentified > 0)
            {
                // Update warrant with any missed crimes
                TransferCrimesToWarrant();

                highAlert = IDedWantedLevel;
            }
            else if (highAlert < PeakWantedLevel
                     && !Main.INI.HighAlert_OnlyIfIdentified)
            {
                highAlert = PeakWantedLevel;
            }
            TriggerHighAlert(highAlert);

            // Cop AI
            foreach (Cop cop in Main.CopMgr.Cops)
            {
                // Fully alerted cops drop just below full, and every cop is marked as required.
                if (cop.Alert.Level >= AlertLevel.FULL)
                {
                    cop.Alert.ForceSet(99, true);  // 99 i/o 100, so he's not interrogated next tick
                }
                cop.MarkAsRequired();
            }
        }

        /// <summary>
        /// Unlike the chase-end path, also clears the high alert.
        /// </summary>
        public void Abort()
        {
            InProgress = false;
            PeakWantedLevel = IDedWantedLevel = NumCopsIdentified 
                = HighAlertWantedLevel = HighAlertSecs = 0;
            ClearCrimes();
        }

        public void HandleSurrenderKeyDown()
        {
            // Ignored once the game's arrest is under way, so the animation and wanted level are
            // left alone.
            if (Function.Call<bool>("IS_PLAYER_BEING_ARRESTED", Game.LocalPlayer))
            {
                return;
            }
            Main.PlayerState.Activity = PlayerActivity.Surrendering;
            // One star puts Update on the in-progress path, where the surrender arrest scan runs.
            Game.LocalPlayer.WantedLevel = 1;
            Main.PlayerPed.Weapons.Unarmed.Select();
            AnimationSet animSet = new AnimationSet("busted");
            Main.PlayerPed.Task.PlayAnimation(animSet, "busted_on_bike", 2.0f, 
               AnimationFlags.Unknown06 | AnimationFlags.Unknown09);
        }

        public void HandleSurrenderKeyUp()
        {
            if (Function.Call<bool>("IS_PLAYER_BEING_ARRESTED", Game.LocalPlayer))
            {
                return;
            }
            Main.PlayerState.Activity = PlayerActivity.None;
            // Releasing the key returns the wanted level to the chase's peak.
            Game.LocalPlayer.WantedLevel = PeakWantedLevel;
            Main.PlayerPed.Task.ClearAllImmediately();
                }

    }
}
