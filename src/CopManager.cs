/*
 * Keeps a capped list of police peds near the player and drives their per-tick behaviour outside
 * and during chases. Update runs in a fixed order: prune and retry missing cops, add new cops in
 * range, update each cop's alert and investigation, align alert levels inside shared cars, then
 * refresh alert blips only with no stars and set the police scanner. A separate missing-cop list
 * holds cops whose Reset has not yet succeeded. Interrogation state, a flag and a walkie-talkie
 * prop, is kept here and torn down by AbortInterrogation and FailInterrogation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Native;

namespace ArrestWarrant
{
    public class CopManager
    {
        /// <summary>
        /// Cops awaiting a successful Reset; retried each update and dropped after more than 10
        /// missed ticks.
        /// </summary>
        private List<Cop> missingCops;
        /// <summary>
        /// Only created when AlertIndicatorsFlash is set; every use sits behind the same setting.
        /// </summary>
        private Timer blipFlashTimer;
        /// <summary>
        /// Tracks whether the scanner was last disabled, so enabling is issued once per switch into
        /// an emergency vehicle.
        /// </summary>
        private bool policeRadioDisabled;

        public List<Cop> Cops { get; private set; }
        public bool InterrogationInProgress { get; set; }
        public GTA.Object InterrogationRadio { get; private set; }

        public CopManager()
        {
            Cops = new List<Cop>();
            missingCops = new List<Cop>();
            InterrogationInProgress = false;
            InterrogationRadio = null;
            if (Main.INI.AlertIndicatorsFlash)
            {
                blipFlashTimer = new Timer();
                blipFlashTimer.Tick += new EventHandler(blipFlashTimer_Tick);
                // Ticks eight times per main interval, giving the flash steps between regular
                // indicator updates.
                blipFlashTimer.Interval = Main.INTERVAL / 8;
            }
        }

        public void Update()
        {
            // Pruning runs before adding so freed slots can be filled in the same update.
            PruneCops();
            TryToResetMissingCops();

            AddNewCopsInArea();
            UpdateCops();

            MatchCopCarAlertLevels();

            // Alert indicators are drawn only with no stars; during a chase ChaseManager deletes
            // them.
            if (Game.LocalPlayer.WantedLevel == 0)
            {
                if (Main.INI.AlertIndicatorsOnCops 
                    || Main.INI.AlertIndicatorsOnMap
                    || Main.INI.InvestigatingCopsAlwaysOnMap)
                {
                    UpdateAlertIndicators();
                }
            }
            if (Main.INI.DisablePoliceRadio)
            {
                EnableRadioForEmergVehicle();
            }
        }

        private void AddNewCopsInArea()
        {
            // Stops scanning once the tracked list is full.
            if (Cops.Count >= Main.INI.MaxTrackedCops)
            {
                return;
            }

            try
            {
                Ped[] peds = World.GetPeds(Main.PlayerPed.Position, Main.INI.MaxTrackingRange);
                foreach (Ped ped in peds)
                {
                    if (Game.Exists(ped) 
                        && ped.PedType == PedType.Cop 
                        && !ped.isDead
                        && !(ped == Main.PlayerPed))
                    {
                        // A ped is skipped if it matches a tracked cop, or it takes over a
                        // vanished cop whose last known position is within 0.1 of it, keeping that
                        // cop's state.
                        bool alreadyExists = false;
                        foreach (Cop cop in Cops)
                        {
                            if (!Game.Exists(ped))
                            {
                                // Leave loop if something goes wrong
                                break;
                            }
                            else if (Game.Exists(cop.Ped))
                            {
                                if (ped == cop.Ped)
                                {
                                    alreadyExists = true;
                                }
                            }
                            else if (ped.Position.DistanceTo(cop.LastExisted) < 0.1f)
                            {
                                // This represents the case where ped and cop were in same place in vehicle,
                                // and ped (returned by Game.GetPeds) was deleted,
                                // and the game allocated a new ped with the same memory address.
                                // Note that this edge case is not nec. distinguished by Game.Exists()!
                                alreadyExists = true;
                                cop.Ped = ped;
                            }

                            if (alreadyExists)
                            {
                                break;
                            }
                        }
                        // Peds in another room count only when within 15 units vertically.
                        // Example: player at z 10 and a cop at z 28 in a different room are 18
                        // apart, so the cop is ignored.
                        if (!alreadyExists
                            && Game.Exists(ped))
                        {
                            // To avoid adding cops off in the distance, I restrict z coord:
                            if (ped.CurrentRoom == Main.PlayerPed.CurrentRoom)
                            {
                                // new Cop
                                Cops.Add(new Cop(ped));
                            }
                            else
                            {
                                float zDistance = Math.Abs(ped.Position.Z - Main.PlayerPed.Position.Z);
                                if (zDistance < 15.0f)
                                {
                                    // new Cop
                                    Cops.Add(new Cop(ped));
                                }
                            }

                            // The equality test works because each addition raises the count by
                            // one from below the cap.
                            if (Cops.Count == Main.INI.MaxTrackedCops)
                            {
                                break;  // Leave loop, since no room for more cops
                            }
                        }
                    }
                }
            }
            catch (NonExistingObjectException) { /* can occur for unknown reason */ }
        }

        /// <summary>
        /// Update Cops' MissingTicks counter, reset missing cops, remove old cops.
        /// </summary>
        private void PruneCops()
        {
            // Iterates backwards so Remove does not skip the next element.
            for (int i = Cops.Count - 1; i >= 0; i--)
            {
                Cop cop = Cops[i];
                if (Game.Exists(cop.Ped))
                {
                    // A cop outside range gains a missing tick and one inside resets to 0; seated
                    // cops use TrackingRange_CopInCar, cops on foot TrackingRange_CopOnFoot, and a
                    // vanished ped always gains a tick.
                    if (cop.Ped.isSittingInVehicle())
	                {
                        if (cop.Distance > Main.INI.TrackingRange_CopInCar)
                        {
                            cop.MissingTicks++;
                        }
                        else
	                    {
                            cop.MissingTicks = 0;
	                    }
                    }
                    else if (cop.Distance > Main.INI.TrackingRange_CopOnFoot)
	                {
                        cop.MissingTicks++;
	                }
                    else
	                {
                        cop.MissingTicks = 0;
	                }
                }
                else  // does not exist
                {
                    cop.MissingTicks++;
                }
                
                // A dead, existing, unidentified cop goes straight to removal. Every other cop is
                // kept while MissingTicks is 5 or less, and a vanished cop may be kept longer
                // under the conditions below.
                if (cop.HasIdentified
                    || !Game.Exists(cop.Ped)
                    || !cop.Ped.isDead
                    )
                {
                    if (cop.MissingTicks <= 5)
                    {
                        continue;
                    }

                    // In some edge cases the game deletes peds out of view - so
                    // keep them with wanted level AND ... 
                    if (!Game.Exists(cop.Ped)
                        && Game.LocalPlayer.WantedLevel <= 0
                        && cop.Alert.Peak != 0
                        // but don't restore peaks after 45 ticks (about 3/4 minute) elapses (not sure game does this):
                        && cop.MissingTicks <= 45
                        // ... if close to player.  This tends to happen for cops who
                        // get far away from the player, enter a vehicle, and "take
                        // off into the horizon", in which case their ped is deleted.
                        // We roughly specify "close" as within cop-on-foot tracking
                        // distance - not sure if this is good.
                        && (cop.LastExisted.DistanceTo(Main.PlayerPed.Position) 
                            <= Main.INI.TrackingRange_CopOnFoot)
                        )
                    {
                        continue;
                    }
                }

                cop.Reset();
                Cops.Remove(cop);
            }
        }

        /// <summary>
        /// Resets every cop before emptying the list; the missing-cop list is left as is.
        /// </summary>
        public void Clear()
        {
            foreach (Cop cop in Cops)
            {
                cop.Reset();
            }
            Cops.Clear();
        }

        public void AddToMissingCopList(Cop cop)
        {
            // Duplicate additions are ignored.
            if (!missingCops.Contains(cop))
            {
                missingCops.Add(cop);
            }
        }

        public void MarkCopsRequired()
        {
            foreach (Cop cop in Main.CopMgr.Cops)
            {
                cop.MarkAsRequiredIfMoving();
            }
        }

        public void CheckHaveCopsSpotted(SpotType thingSeen)
        {
            if (thingSeen == SpotType.Weapon)
	        {
                // Weapon spotting applies only with no stars, on foot, and with a weapon other
                // than unarmed, parachute or the melee slot.
                if (Game.LocalPlayer.WantedLevel > 0 
                    || Main.PlayerPed.isInVehicle()
                    || Main.PlayerPed.Weapons.Current == Weapon.Unarmed
                    || Main.PlayerPed.Weapons.Current == Weapon.Parachute
                    || Main.PlayerPed.Weapons.Current == Main.PlayerPed.Weapons.AnyMelee
                    )
                {
                    return;
                }
	        }
            else if (thingSeen == SpotType.Vehicle)
	        {
                  // Vehicle spotting needs the player seated in an existing vehicle that is not a
                  // train.
                  if (!Main.PlayerPed.isSittingInVehicle()
                      || !Game.Exists(Main.PlayerVehicle)
                      || Main.PlayerVehicle.Model.isTrain)
                {
                    return;
                }  
	        }
            
            // Every tracked cop runs its own check; this method returns no result.
            foreach (Cop cop in Main.CopMgr.Cops)
            {
                cop.CheckHasSpotted(thingSeen);
}
        }

        public void TryToResetMissingCops()
        {
            for (int i = missingCops.Count - 1; i >= 0; i--)
            {
                Cop cop = missingCops[i];
                // Cops still in the tracked list are not aged here, since PruneCops ages them.
                if (!Cops.Contains(cop))
                {
                    cop.MissingTicks++;
                }

                // A cop leaves the list when Reset reports true or after more than 10 ticks; Reset
                // is retried every update until then.
                if (cop.Reset()
                    || cop.MissingTicks > 10)
                {
                    missingCops.Remove(cop);
                    continue;
                }
            }
        }

        public bool AreAllCopsAboard(Vehicle v)
        {
            // True unless some tracked cop is assigned to v without yet sitting in it; an empty
            // list gives true.
            return Cops.All(cop => !Game.Exists(cop.Ped) 
                                   || !Game.Exists(cop.Ped.CurrentVehicle) 
                                   || cop.Ped.CurrentVehicle != v 
                                   || cop.Ped.isSittingInVehicle());
        }

        /// <summary>
        /// Updates Cops' Alert levels and Investigations.
        /// </summary>
        private void UpdateCops()
        {
            // Nothing is updated while the player is dead.
            if (Main.PlayerPed.Health <= 0)
            {
                return;
            }

            foreach (Cop cop in Cops)
            {
                cop.Update();
            }

            #region Update Cops detecting player noises & sightings

            // In car or on foot?
            if (Game.LocalPlayer.WantedLevel == 0
                && Game.LocalPlayer.CanControlCharacter) // fix accidental activation of investigation when player being arrested
            {
                // Noise radius
                float radius;

                // Faster movement is heard further away. Example: speed 3 gives radius 4; speed 12
                // gives 11.
                if (Main.PlayerState.Speed <= 5)  // in m/s (18kph)
                {
                    radius = 4;
                }
                else
                {
                    radius = Main.PlayerState.Speed - 1;
                }

                // Get nearby peds to test against Cops' hearing/sight
                Ped[] nearbyPeds = Helpers.GetPeds(Main.PlayerPed.Position, radius);

                // Stops as soon as any cop's alert or investigation raises a wanted level, so
                // later cops are not checked in that update.
                foreach (Cop cop in Cops)
                {
                    if (Game.Exists(cop.Ped))
                    {
                        cop.Alert.Update(nearbyPeds);
                        if (Game.LocalPlayer.WantedLevel > 0)
                        {
                            break; // player spotted
                        }

                        // Cops may investigate after sighting player
                        cop.UpdateInvestigation();
                        if (Game.LocalPlayer.WantedLevel > 0)
                        {
                            // Player may have been spotted by another cop or did something dumb
                            break;
                        }
                    }
                }
            }

            #endregion
        }

        private void MatchCopCarAlertLevels()
        {
            // Each vehicle is handled once even when several tracked cops share it.
            List<Vehicle> doneCars = new List<Vehicle>();
            foreach (Cop cop in Cops)
            {
                if (Game.Exists(cop.Ped) && cop.Ped.isSittingInVehicle()
                    && Game.Exists(cop.Ped.CurrentVehicle) && !doneCars.Contains(cop.Ped.CurrentVehicle))
                {
                    List<Cop> passengerCops = Helpers.GetPassengerCops(cop.Ped.CurrentVehicle, true);
                    // Picks the passenger with the highest alert; ties keep the earlier one.
                    Cop mostAlerted = passengerCops[0];
                    for (int i = 1; i < passengerCops.Count; i++)
                        if (passengerCops[i].Alert.Level > mostAlerted.Alert.Level)
                        {
                            mostAlerted = passengerCops[i];
                        }
                    // When that cop has any alert, the others copy its level and catch up its
                    // unalerted-sighting ticks, join its investigation if they have none, or share
                    // its sighting if they do.
                    if (mostAlerted.Alert.Level > 0)
                    {
                        foreach (Cop passengerCop in passengerCops)
                        {
                            if (passengerCop != mostAlerted)
                            {
                                // Ensures their tick counters match exactly with mostAlerted (who is or is not spotting player)
                                if (passengerCop.Alert.TicksSeenWithoutAlert < mostAlerted.Alert.TicksSeenWithoutAlert)
                                {
                                    passengerCop.Alert.ForceSetTicksSeenWithoutAlert(mostAlerted.Alert.TicksSeenWithoutAlert);
                                }

                                // According to Main.INI policy, they may not start rising-up (forceSetPeak = false)
                                passengerCop.Alert.ForceSet(mostAlerted.Alert.Level, false);

                                if (mostAlerted.Investigation != null)
                                {
                                    if (passengerCop.Investigation == null)
                                    {
                                        passengerCop.InheritInvestigation(mostAlerted.Investigation);
                                    }
                                    else if (mostAlerted.CanSeePlayer)
                                    {
                                        passengerCop.SetCanSeePlayer();
                                    }
                                }
                            }
                        }
                    }
                    doneCars.Add(cop.Ped.CurrentVehicle);
                    passengerCops.Clear();
                }
            }
        }

        private void UpdateAlertIndicators()
        {
            foreach (Cop cop in Cops)
            {
                if (Game.Exists(cop.Ped))
                {
                    if (cop.Alert.Indicator != null)
                    {
                        cop.Alert.Indicator.Update();

                        if (Main.INI.AlertIndicatorsFlash)
                        {
                            if (cop.Alert.Level >= AlertLevel.FULL)  // this is before interrogation start, so full global alert
                            {
                                cop.Alert.Indicator.SetFlashes(BlipColor.Red, 25);
                            }
                            else if (cop.Alert.Status == AlertStatus.Rising)
                            {
                                // Rising alerts flash white once per 5 points of change, rounded
                                // up and at least once. Example: change 12 gives 3 flashes, change
                                // 0 gives 1.
                                int numFlashes = (int)Math.Ceiling(cop.Alert.Change / 5f);
                                if (numFlashes == 0)
                                {
                                    numFlashes = 1;
                                }
                                cop.Alert.Indicator.SetFlashes(BlipColor.White, numFlashes);
                            }
                            else if (cop.Alert.Status == AlertStatus.Draining)
                            {
                                cop.Alert.Indicator.SetFlashes(BlipColor.Blue, 1);
                            }
                            if (cop.Alert.Indicator.IsFlashing)
                            {
                                // Starting the timer lets blipFlashTimer_Tick animate flashes
                                // between updates.
                                blipFlashTimer.Start();
                            }
                        }
                    }
                }
            }
        }

        void blipFlashTimer_Tick(object sender, EventArgs e)
        {
            // Flashes every cop's indicator on each tick until a full main interval has passed,
            // then refreshes the flashing indicators and stops the timer.
            if (blipFlashTimer.ElapsedTime >= Main.INTERVAL)
            {
                foreach (Cop cop in Cops)
                {
                    if (cop.Alert.Indicator.IsFlashing)
                    {
                        cop.Alert.Indicator.Update();
                    }
                }
                blipFlashTimer.Stop();
            }
            else
            {
                foreach (Cop cop in Cops)
                {
                    cop.Alert.Indicator.Flash();
                }
            }
        }

        public Cop GetCopFromPed(Ped p)
        {
            if (!Game.Exists(p))
            {
                return null;
            }
            // Returns null for a missing ped or an untracked one.
            return Cops.FirstOrDefault(cop => Game.Exists(cop.Ped) && cop.Ped == p);
        }

        /// <summary>
        /// Used only to initiate interrogation from OnKeyDown().
        /// </summary>
        public Cop GetNearest(bool includeNonexistent = false)
        {
            // With includeNonexistent, cops without a ped compete using their Distance value; an
            // empty list returns null.
            float minDist = float.MaxValue;
            Cop nearestCop = null;
            foreach (Cop cop in Cops)
            {
                if (Game.Exists(cop.Ped) || includeNonexistent)
                {
                    if (minDist > cop.Distance)
                    {
                        minDist = cop.Distance;
                        nearestCop = cop;
                    }
                }
            }
            return nearestCop;
        }

        public void FailInterrogation()
        {
            AbortInterrogation();
            // Collected before any cop is reset in the loop below.
            List<Cop> questioning = Cops.FindAll(cop => cop.Status == CopActivity.Interrogating
                || cop.Status == CopActivity.WatchingInterrogation);

            // An active high alert turns the failed interrogation into a resumed pursuit;
            // otherwise a 1-star chase starts and, if nobody has identified the player, the crime
            // shows as Noncompliance.
            if (Main.Chase.HighAlertSecs > 0)
            {
                Main.Chase.ResumePrevious();
            }
            else
            {
                Main.Chase.GiveStars(1);
                if (Main.INI.ShowMsg_CrimeSpotted 
                    && Main.Chase.NumCopsIdentified == 0)
                {
                    Main.HUD.ShowCrime("Noncompliance");
                }
            } 

            foreach (Cop cop in Cops)
            {
                if (questioning.Contains(cop))
                {
                    if (Game.Exists(cop.Ped))
                    {
                        // could conceivably be, in edge-case of:
                        // player got close to hiding place
                        // -> getting player -> interrogation start -> player hides...
                        cop.Ped.Task.ClearAll();  
                    }

                    // player may have given up based on recognition and thus yielded no
                    // wanted level, but interrogation flow will continue internally (I don't
                    // have a way of stopping it)
                    if (cop.InterrogationTicks > 6 - Main.Warrant.Rating)
                    {
                        // Example: warrant rating 2 needs more than 4 interrogation ticks before
                        // the cop spots the face; a higher rating lowers the bar.
                        cop.SpotPlayer(SpotType.Face);
                    }
                }
                cop.Reset();
            }
        }

        public void AbortInterrogation()
        {
            InterrogationInProgress = false;
            // Deletes the radio prop only if it still exists; the property keeps its reference.
            if (Game.Exists(InterrogationRadio))
            {
                InterrogationRadio.Delete();
            }
        }

        public void CreateInterrogationRadio(Ped interrogator)
        {
            // The prop is created 10 units below the player's offset position, then attached to
            // the interrogator's right hand with zero offsets.
            Vector3 playerPos = Main.PlayerPed.GetOffsetPosition(new Vector3(0, 0, -10));
            InterrogationRadio = World.CreateObject(Model.FromString("amb_walkietalkie"), playerPos);

            Vector3 positionOffset = new Vector3(0, 0, 0);
            Vector3 rotationOffset = new Vector3(0, 0, 0);
            InterrogationRadio.AttachToPed(interrogator, 
                Bone.RightHand,
                positionOffset, rotationOffset);
        }

        private void EnableRadioForEmergVehicle()
        {
            if (Main.PlayerPed.isSittingInVehicle() 
                && Game.Exists(Main.PlayerVehicle)
                && Helpers.IsEmergencyVehicle(Main.PlayerVehicle))
            {
                // The scanner is enabled only on the first update in an emergency vehicle after
                // being disabled; outside one it is disabled on every call.
                if (policeRadioDisabled)
                {
                    Function.Call("ENABLE_POLICE_SCANNER");
                    policeRadioDisabled = false;
                }
            }
            else
            {
                Function.Call("DISABLE_POLICE_SCANNER");
        policeRadioDisabled = true;
    }
}
    }
}
