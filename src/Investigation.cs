/*
 * Runs one cop's step-by-step pursuit of a player who has no wanted level. Each call to Perform
 * decides whether the cop gives up, interrogates, tails a visible player or searches for a lost
 * one. LastSawPlayer is the shared target: following, guessing and searching all overwrite it and
 * move the cop toward it. The guess list keeps new search points apart and its count caps
 * guessing. Per-call counters gate each transition, and GiveUp ends the run by resetting the cop's
 * behaviour and clearing InProgress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Native;

namespace ArrestWarrant
{
    public class Investigation
    {

        public bool InProgress { get; private set; }
        public bool IsCatchingUp { get; private set; }
        public bool HasWarned { get; private set; }
        public Vector3 LastSawPlayer { get; private set; }
        /// <summary>
        /// Counts Perform calls in which the cop could not see the player, skipping calls where he
        /// is getting into a vehicle. SetSawPlayer resets it. SearchForPlayer keeps tailing while
        /// it is below 3, and GoToLocationOnFoot sprints once it passes 3.
        /// </summary>
        public int LostPlayerTicks { get; private set; }
        /// <summary>
        /// Derived from the guess list, so the zero vectors the constructor adds also count toward
        /// Investigation_SearchGuesses and also take part in GetDistanceToClosestGuess.
        /// </summary>
        public int NumGuesses { get { return guessList.Count; } }

        private List<Vector3> guessList;
        private Cop cop;
        /// <summary>
        /// Cop position when LastSawPlayer was last set. In-car guesses must lie closer to
        /// LastSawPlayer than to this point, which pushes the search onward past the spot where the
        /// player was last seen.
        /// </summary>
        private Vector3 sawPlayerFrom;
        private int ticksSinceThreat;
        /// <summary>
        /// Counts search calls spent heading for LastSawPlayer. Above 45 the cop treats the target
        /// as reached, so an unreachable target cannot hold him forever.
        /// </summary>
        private int lostEnRouteTicks;
        /// <summary>
        /// Consecutive search calls with zero speed. It triggers retry guesses, widens the guess
        /// radii, and above 10 forces the reached-target handling.
        /// </summary>
        private int stuckTicks;
        /// <summary>
        /// Shared by two paths, the unalerted stand-still path in Perform and the lost-player path
        /// in HandleReachedLastKnownPosition. Each of them gives up once it reaches
        /// GIVE_UP_STAND_STILL_TICKS.
        /// </summary>
        private int givingUpTicks;
        private const int GIVE_UP_STAND_STILL_TICKS = 5;

        /// <summary>
        /// Records the cop's current position as the vantage point for the given sighting. Passing
        /// false for performImmediately lets the caller delay the first Perform step.
        /// </summary>
        public Investigation(Cop investigator, Vector3 lastSeenPlayerLocation, int numGuesses = 0, bool performImmediately = true)
        {
            InProgress = true;
            IsCatchingUp = HasWarned = false;
            LostPlayerTicks = 0;
            guessList = new List<Vector3>();
            for (int i = 0; i < numGuesses; i++)
            {
                guessList.Add(Vector3.Zero);
            }
            cop = investigator;
            LastSawPlayer = lastSeenPlayerLocation;
            sawPlayerFrom = cop.Ped.Position;
            ticksSinceThreat = lostEnRouteTicks = stuckTicks = givingUpTicks = 0;
            if(performImmediately)
            {
                Perform();
            }
        }
        /// <summary>
        /// Resets the loss counter and the guesses so that a later loss starts with a full guess
        /// budget. The target itself is left alone, because the Follow methods refresh it while the
        /// player is in view.
        /// </summary>
        public void SetSawPlayer()
        {
            LostPlayerTicks = 0;
            guessList.Clear();
        }
        /// <summary>
        /// Unlike SetSawPlayer, this snaps the target to the player's exact current position, with
        /// the cop's position as the new vantage point.
        /// </summary>
        public void SetHeardPlayer()
        {
            LastSawPlayer = Main.PlayerPed.Position;
            sawPlayerFrom = cop.Ped.Position;
            SetSawPlayer();
        }
        /// <summary>
        /// Only a player moving faster than 1 with no interrogation running gets a warning.
        /// HasWarned is set only when a line is actually spoken.
        /// </summary>
        public void TellPlayerToStop()
        {
            if (Main.PlayerState.Speed > 1.0f && !Main.CopMgr.InterrogationInProgress)
            {
                // When both are in vehicles, only a driving cop within 60 warns, and his siren is
                // switched off. A cop in a car chasing a player on foot falls through to the 25 m
                // on-foot check.
                if (cop.Ped.isSittingInVehicle() && Game.Exists(cop.Car) && Main.PlayerPed.isSittingInVehicle() && Game.Exists(Main.PlayerVehicle)) // If both cop and player are in a vehicle
                {
                    
                    if (cop.Distance <= 60.0f && Helpers.IsDriver(cop.Ped, cop.Car)) // If cop is driving his car
                    {
                            cop.Car.SirenActive = false;
                            cop.Ped.SayAmbientSpeech("PULL_OVER");
                            HasWarned = true;
                    }
                }
                else if (cop.Distance <= 25.0f) // On foot
                {
                    cop.Ped.SayAmbientSpeech("SPOT_CRIME");
                    HasWarned = true;
                }
            }
        }
        public void Perform()
        {
            // Returning here changes no counters, so the investigation is frozen rather than ended
            // while the ped is gone or the player is wanted.
            if (!Game.Exists(cop.Ped) || Game.LocalPlayer.WantedLevel > 0)
            {
                return;
            }

            // An unalerted cop on foot turns to the player or stands still for
            // GIVE_UP_STAND_STILL_TICKS calls and then gives up. A seated cop gives up at once.
            if (cop.Alert.Level < AlertLevel.YELLOW) // If cop hasn't been alerted
            {
                if (cop.Ped.isSittingInVehicle() || givingUpTicks >= GIVE_UP_STAND_STILL_TICKS)
                {
                    GiveUp();
                }
                else if (cop.CanSeePlayer)
                {
                    cop.Ped.Task.TurnTo(Main.PlayerPed);
                    givingUpTicks++;
                }
                else
                {
                    cop.Ped.Task.StandStill(Main.INTERVAL);
                    givingUpTicks++;
                }
            }
            else
            {
                // The movement speed is set before branching, so it reflects the catching-up and
                // lost state left by the previous call.
                DetermineMoveSpeed();
                ticksSinceThreat++;

                // Since && binds tighter than ||, the Investigating status is paired only with the
                // line-of-sight check. Cops already interrogating or watching stay in
                // interrogation without needing to see the player.
                if (cop.Alert.Level == AlertLevel.FULL && cop.Distance < 2.5f && !cop.Ped.isInVehicle() && !cop.Ped.isRagdoll && (cop.CanSeePlayer || cop.Status == CopActivity.Investigating && Helpers.CanCharSeeChar(cop.Ped, Main.PlayerPed) || cop.Status == CopActivity.Interrogating || cop.Status == CopActivity.WatchingInterrogation))
                {
                    PerformInterrogation();
                }
                else if (cop.Status == CopActivity.Interrogating && cop.Distance > 3.0f && cop.IsDistanceGrowing && !Main.PlayerPed.isRagdoll && !Main.PlayerPed.isGettingUp && (Main.PlayerState.Speed > 0.5f || Main.PlayerPed.isSittingInVehicle()))
                {
                    // If player just ran away or drove away
                    if (Main.PlayerState.Speed < 3.0f && (!Game.Exists(Main.PlayerVehicle) || Main.PlayerVehicle.Speed <= 3.0f))
                    {
                        Function.Call("SET_PLAYER_MOOD_PISSED_OFF", Helpers.GetPlayerID(), 2);
                        Main.PlayerPed.SayAmbientSpeech("SOLICIT_BUM_RESP_NEG");
                        Function.Call("SET_PLAYER_MOOD_NORMAL", Helpers.GetPlayerID());
                    }
                    else
                    {
                        Main.PlayerPed.SayAmbientSpeech("CHASED");
                    }
                    Main.CopMgr.FailInterrogation();
                }
                else if (cop.CanSeePlayer)
                {
                    if (cop.Alert.Level >= AlertLevel.RED)
                    {
                        // At red alert the cop keeps his distance up to
                        // Investigation_RedAlertRange and only stands still on a spot he is
                        // allowed to hold. At FULL alert he always tails.
                        if ((cop.Distance > Main.INI.Investigation_RedAlertRange) || cop.Alert.Level == AlertLevel.FULL || !CanStandInCurrentPosition(cop.Ped))
                        {
                            TailPlayer();
                        }
                        else
                        {
                            HandlePlayerNearby();
                        }
                    }
                    else
                    {
                        if ((cop.Distance > Main.INI.Investigation_YellowAlertRange) || !CanStandInCurrentPosition(cop.Ped))
                        {
                            TailPlayer();
                        }
                        else
                        {
                            HandlePlayerNearby();
                        }
                    }
                    // This counter grows only on calls where the player is in view.
                    cop.InvestigationTicks++;
                }
                else
                {
                    SearchForPlayer();
                    // Boarding a vehicle does not count as time lost, so the search timers pause
                    // while the cop gets in.
                    if (!cop.Ped.isGettingIntoAVehicle)
                    {
                        LostPlayerTicks++;
                    }
                }
                // After any branch, a driving cop uses his siren from red alert upward. A seated
                // non-driver is marked Passenger, which stops SearchForPlayer from issuing drive
                // tasks or counting him as stuck.
                if(cop.Ped.isSittingInVehicle() && Game.Exists(cop.Car))
                {
                    if(Helpers.IsDriver(cop.Ped, cop.Car))
                    {
                        if(cop.Alert.Level >= AlertLevel.RED)
                        {
                            cop.Car.SirenActive = true;
                        }
                    }
                    else
                    {
                        cop.Status = CopActivity.Passenger;
                    }
                }

            }
        }

        /// <summary>
        /// Within 2.5 m of the player any spot will do. Otherwise the cop must be away from the
        /// street, as tested by IsInRangeOfStreet, and have nobody within 1.75 m.
        /// </summary>
        private bool CanStandInCurrentPosition(Ped p)
        {
            return (cop.Distance <= 2.5f || (!Helpers.IsInRangeOfStreet(p.Position, 9.0f, 3.0f) && !Helpers.IsAnyoneStandingInRangeOfPed(p, 1.75f, false)));
        }
        /// <summary>
        /// ticksSinceThreat grows on every alerted call, not only here, so the first nearby call
        /// after a long chase can threaten at once.
        /// </summary>
        private void HandlePlayerNearby()
        {
            cop.Ped.Task.TurnTo(Main.PlayerPed);
            if (ticksSinceThreat >= 15) // Cop threatens player occasionally
            {
                cop.Ped.SayAmbientSpeech("INTIMIDATE");
                ticksSinceThreat = 0;
            }
        }
        /// <summary>
        /// A cop counts as car-based while a non-helicopter car exists within 25 m, even if he is
        /// on foot beside it. A slow, close, visible player in a vehicle, with the cop seated at
        /// yellow alert, gets no new task, and neither does a player on foot watched by a seated
        /// yellow-alert cop. In both cases the current task continues.
        /// </summary>
        public void TailPlayer() // Cop directly follows player.
        {
            // If player and cop are still driving
            if (Game.Exists(cop.Car) && !cop.Car.Model.isHelicopter && cop.Ped.Position.DistanceTo(cop.Car.Position) < 25.0f) // if cop is driving
            {
                if (Game.Exists(Main.PlayerVehicle))
                {
                    if (Main.PlayerState.Speed < 5.0f && cop.Distance <= 15.0f && cop.CanSeePlayer && (cop.Alert.Level >= AlertLevel.RED || !cop.Ped.isSittingInVehicle()))
                    {
                        FollowPlayerOnFoot();
                    }
                    else if (Main.PlayerState.Speed >= 5.0f || cop.Distance > 15.0f || !cop.CanSeePlayer)
                    {
                        FollowPlayerInCar();
                    }
                }
                else if (cop.Alert.Level >= AlertLevel.RED || !cop.Ped.isSittingInVehicle()) // player on foot, cop in car
                {

                    FollowPlayerOnFoot();
                }
            }
            else // cop on foot
            {
                FollowPlayerOnFoot();
            }

        }
        private void FollowPlayerOnFoot()
        {
            // The interrogation statuses are kept here, so tailing during an interrogation does
            // not reset the cop to Investigating.
            if (cop.Status != CopActivity.Investigating && cop.Status != CopActivity.Interrogating && cop.Status != CopActivity.WatchingInterrogation)
            {
                cop.MarkAsInvestigating();
            }
            Vector3 offset;
            // Offsets are relative to the player. A driver's target is 1.25 m to the left and 0.75
            // m back, and a moving player on foot is led by 1 m.
            if (Main.PlayerPed.isSittingInVehicle()) // player driving
            {
                offset = new Vector3(-1.25f, -0.75f, 0.0f);
            }
            else if (Main.PlayerState.Speed == 0.0f || Main.PlayerPed.isInAir) // player standing still
            {
                offset = Vector3.Zero;
            }
            else
            {
                offset = new Vector3(0.0f, 1.0f, 0.0f);
            }
            Vector3 pos = Main.PlayerPed.GetOffsetPosition(offset).ToGround();
            // A computed point more than 100 m from the cop is ignored, and the cop keeps heading
            // for the previous target.
            if (cop.Ped.Position.DistanceTo(pos) < 100.0f)
            {
                LastSawPlayer = pos;
                sawPlayerFrom = cop.Ped.Position;
            }
            GoToLocationOnFoot(LastSawPlayer);
        }
        /// <summary>
        /// Relies on Main.PlayerVehicle existing, which TailPlayer checks before calling. The
        /// target is 6 m behind the player's vehicle.
        /// </summary>
        private void FollowPlayerInCar()
        {
            if (cop.Status != CopActivity.Investigating)
            {
                cop.MarkAsInvestigating();
            }
            Vector3 pos = Main.PlayerVehicle.GetOffsetPosition(new Vector3(0.0f, -6.0f, 0.0f));
            if (cop.Ped.Position.DistanceTo(pos) < 100.0f)
            {
                LastSawPlayer = pos;
                sawPlayerFrom = cop.Ped.Position;
            }
            GoToLocationInCar(LastSawPlayer);
        }
        /// <summary>
        /// The base speed tracks the player, is raised when far away and adjusted at red alert. For
        /// example, a player at 8 with the cop 70 m away gives 12.5 + 5 = 17.5. A player at 20 with
        /// the cop 100 m away at red gives 22.5 + 10 + 2.5 = 35.
        /// </summary>
        private void GoToLocationInCar(Vector3 pos)
        {
            float speed;
            if (Main.PlayerState.Speed < 5.0f)
            {
                speed = 10.0f;
            }
            else if (Main.PlayerState.Speed < 10.0f)
            {
                speed = 12.5f;
            }
            else
            {
                speed = Main.PlayerState.Speed + 2.5f;
            }
            if (cop.Distance > 90.0f)
            {
                speed += 10.0f;
            }
            else if (cop.Distance > 60.0f)
            {
                speed += 5.0f;
            }
           
            if (cop.Alert.Level >= AlertLevel.RED) // driving aggressively
            {
                if (Main.PlayerState.Speed > 10.0f) //player driving fast, increase cop speed
                {
                    speed += 2.5f;
                }
                else if (Main.PlayerState.Speed < 1.0f && cop.Distance < 25.0f && LostPlayerTicks == 0)
                {
                    // Easing off only when the player is nearly stopped, close and still in view
                    // keeps the cop from ramming a stopped car.
                    speed -= 2.5f;
                }
                // Red alert and lower alert pass opposite values in the two trailing DriveTo
                // flags.
                cop.Ped.Task.DriveTo(cop.Car, pos, speed, false, true);
            }
            else
            {
                cop.Ped.Task.DriveTo(cop.Car, pos, speed, true, false);
            }

        }
        private void GoToLocationOnFoot(Vector3 pos)
        {
            // The gap between range+10 and range+5 keeps IsCatchingUp from flickering. With a
            // range of 20, it turns on beyond 30 m, turns off inside 25 m, and keeps its old value
            // in between.
            if (Main.PlayerPed.isSittingInVehicle() || (cop.Alert.Level >= AlertLevel.RED && cop.Distance > Main.INI.Investigation_RedAlertRange + 10.0f) ||
                (cop.Alert.Level < AlertLevel.RED && cop.Distance > Main.INI.Investigation_YellowAlertRange + 10.0f))
            {
                IsCatchingUp = true;
            }
            else if ((cop.Alert.Level >= AlertLevel.RED && cop.Distance < Main.INI.Investigation_RedAlertRange + 5.0f) || 
                (cop.Alert.Level < AlertLevel.RED && cop.Distance < Main.INI.Investigation_YellowAlertRange + 5.0f))
            {
                IsCatchingUp = false;
            }
            // A cop still in a vehicle first leaves it, and only once he is seated. He gets no
            // movement task on that call.
            if (Game.Exists(cop.Ped.CurrentVehicle) && cop.Ped.isInVehicle() && !cop.Ped.isGettingIntoAVehicle)
            {
                if(cop.Ped.isSittingInVehicle())
                {
                    cop.Ped.Task.LeaveVehicle(cop.Ped.CurrentVehicle, true);
                }
            }
            else if (IsCatchingUp || LostPlayerTicks > 0 || cop.Alert.Level >= AlertLevel.FULL)
            {
                // Sprints after more than 3 lost calls, for a player faster than 6, or beyond 30
                // m. Otherwise he jogs while lost or more than 3.5 m from the target, and else
                // walks.
                if(LostPlayerTicks > 3 || Main.PlayerState.Speed > 6.0f || cop.Distance > 30.0f)
                {
                    SprintToPosition(pos);
                }
                else if(LostPlayerTicks > 0 || cop.Ped.Position.DistanceTo(pos) > 3.5f)
                {
                    JogToPosition(pos);
                }
                else
                {
                    WalkToPosition(pos);
                }
            }
            else
            {
                WalkToPosition(pos);
            }
            
        }
        /// <summary>
        /// The sprint, jog and walk helpers differ only in the integer move-mode argument (4, 3 or
        /// 2) passed to the same nav-mesh task.
        /// </summary>
        private void SprintToPosition(Vector3 pos)
        {
            if (!Game.Exists(cop.Ped))
            {
                return;
            }
            Function.Call("TASK_FOLLOW_NAV_MESH_TO_COORD_NO_STOP", cop.Ped, pos.X, pos.Y, pos.Z, 4, -2.0, 1.0);
            // Cleared after every new task so the ped can still respond to events while following.
            cop.Ped.BlockPermanentEvents = false;
        }
        private void JogToPosition(Vector3 pos)
        {
            
            if (!Game.Exists(cop.Ped))
            {
                return;
            }
            Function.Call("TASK_FOLLOW_NAV_MESH_TO_COORD_NO_STOP", cop.Ped, pos.X, pos.Y, pos.Z, 3, -2.0, 1.0);
            cop.Ped.BlockPermanentEvents = false;
        }
        private void WalkToPosition(Vector3 pos)
        {
            if (!Game.Exists(cop.Ped))
            {
                return;
            }
            Function.Call("TASK_FOLLOW_NAV_MESH_TO_COORD_NO_STOP", cop.Ped, pos.X, pos.Y, pos.Z, 2, -2.0, 1.0);
            cop.Ped.BlockPermanentEvents = false;
        }
        private void DetermineMoveSpeed()
        {
            // The run multiplier applies while catching up or after 2 lost calls, one lost call
            // sooner than SearchForPlayer stops tailing. One specific model hash gets
            // Investigation_FatCopRunSpeed.
            if(IsCatchingUp || LostPlayerTicks >= 2)
            {
                if(cop.Ped.Model.Hash == -370395528)
                {
                    Function.Call("SET_CHAR_MOVE_ANIM_SPEED_MULTIPLIER", cop.Ped, Main.INI.Investigation_FatCopRunSpeed);
                }
                else
                {
                    Function.Call("SET_CHAR_MOVE_ANIM_SPEED_MULTIPLIER", cop.Ped, Main.INI.Investigation_RunSpeed);
                }
               
            }
            else
            {
                Function.Call("SET_CHAR_MOVE_ANIM_SPEED_MULTIPLIER", cop.Ped, Main.INI.Investigation_WalkSpeed);
            }
        }

        private void SearchForPlayer() // Cop can't see player. Have to use intuition
        {

            // For the first three lost calls, or while alert is rising, the cop keeps tracking the
            // player's live position through TailPlayer instead of searching.
            if (LostPlayerTicks < 3 || cop.Alert.Status == AlertStatus.Rising) // If cop is still high alert or just lost sight of player
            {
                TailPlayer();
                return;
            }
            

            // A detection through this check counts as a sighting and skips the rest of the search
            // for this call.
            if (cop.IsPlayerInSecondaryVision(150.0f, cop.Alert.Level/15)) // Checks for player by other means eg. light, noise...
            {
                cop.SetCanSeePlayer();
                return;
            }

            // Move to last location player was seen in hope of finding player/getting in range with other search methods
            // Once reached, intuitively tries to find player
            
            // If travelling on foot & not in range, or travelling in vehicle 
            float speed = float.MaxValue;
            // Speed stays at float.MaxValue for passengers and for cops boarding a vehicle, so
            // they are never counted as stuck and never re-issue the slow-car drive below.
            if(cop.Ped.isSittingInVehicle() && Game.Exists(cop.Car))
            {
                if(cop.Status != CopActivity.Passenger)
                {
                    speed = cop.Car.Speed;
                }
            }
            else if(!cop.Ped.isGettingIntoAVehicle)
            {
                speed = Helpers.GetHorizontalSpeed(cop.Ped);
            }
            

            // Once stuck for 2 or more calls, a guess is tried on every even count. A successful
            // guess resets stuckTicks to 0. A failed one bumps it to an odd value, so the next
            // stationary call brings it back to even for a retry with wider radii. This path skips
            // the en-route counting below.
            if(stuckTicks >= 2 && stuckTicks % 2 == 0 && NumGuesses < Main.INI.Investigation_SearchGuesses)
            {
                if (cop.Ped.isSittingInVehicle()) // in vehicle and "stuck"
                {
                    GuessPlayerCoordInCar();
                }
                else
                {
                    GuessPlayerCoordOnFoot();
                }
                if (stuckTicks > 0) // found no position: still stuck
                {
                    stuckTicks++;
                }
                return;
            }
            else
            {
                
                // On foot any standstill counts as stuck. In a car it counts only at red alert, so
                // lower-alert traffic stops are ignored.
                if (speed == 0.0f && (!cop.Ped.isSittingInVehicle() || cop.Alert.Level >= AlertLevel.RED))
                {
                    stuckTicks++;
                }
                else
                {
                    stuckTicks = 0;
                }
            }
            lostEnRouteTicks++;
            float dist = cop.Ped.Position.DistanceTo(LastSawPlayer);
            // The target counts as reached within 12.5 m in a car or 2.75 m on foot, after 45
            // en-route calls, or after more than 10 stuck calls.
            if ((dist < 12.5f && (cop.Ped.isSittingInVehicle() || dist < 2.75f)) || lostEnRouteTicks > 45 || stuckTicks > 10)
            {
                HandleReachedLastKnownPosition();
            }
            else if(cop.Ped.isSittingInVehicle()) // if in a vehicle
            {
                // The drive is only re-issued when the car has nearly stopped and the cop is not
                // in a passenger role, so a running drive task is not restarted every call.
                if(speed < 5.0f && cop.Status != CopActivity.Passenger && cop.Status != CopActivity.WaitingForPassenger)
                {
                    GoToLocationInCar(LastSawPlayer);
                }
            }
            else if(speed == 0.0f) // if on foot & needs to wander over to last seen position
            {
                GoToLocationOnFoot(LastSawPlayer);
            }
        }
        /// <summary>
        /// A failed guess leaves the cop where he is, with the en-route counter cleared, and the
        /// next calls try again from here.
        /// </summary>
        private void HandleReachedLastKnownPosition()
        {
            lostEnRouteTicks = 0;
            if (NumGuesses < Main.INI.Investigation_SearchGuesses && stuckTicks <= 10) // When reached last known position, wander around hoping to see player
            {
                if (cop.Ped.isSittingInVehicle()) // in vehicle
                {
                    GuessPlayerCoordInCar();
                }
                else // on foot
                {
                    GuessPlayerCoordOnFoot();
                }
            }
            else // lost player, fails to find. give up after 5 ticks
            {
                // LOST_HIM is spoken only on the first call. After five more calls the cop gives
                // up, and the alert's unseen-tick count is forced to 999.
                if (givingUpTicks == 0)
                {
                    cop.Ped.SayAmbientSpeech("LOST_HIM");
                }
                if (givingUpTicks < GIVE_UP_STAND_STILL_TICKS)
                {
                    givingUpTicks++;
                }
                else
                {
                    GiveUp();
                    cop.Alert.ForceSetTicksSeenWithoutAlert(999);
                }
            }
        }
        private void GuessPlayerCoordOnFoot()
        {
            Vector3 pos;

            // The ring widens by 3 m per stuck call on each side. For example, stuckTicks 4 gives
            // 18 to 62 m from LastSawPlayer.
            float minDist = 30.0f - stuckTicks * 3;
            float maxDist = 50.0f + stuckTicks * 3;
            bool validPos = false;

            short numTries = 0;
            do
            {
                numTries++;
                pos = GetCoordAround(LastSawPlayer, minDist, maxDist).ToGround();
                float distFromCop = pos.DistanceTo(cop.Ped.Position);
                float distFromPlayer = pos.DistanceTo(Main.PlayerPed.Position);
                // The allowed distance from the real player grows by 10 m per guess already made.
                // Early guesses must be about as close to the player as to the cop, and later ones
                // may drift further.
                float maxDistFromPlayer = distFromCop + 10.0f * (NumGuesses + 1);

                // A guess must be within 100 m of the cop, off the street, within 5 m of the last
                // target's height, more than 25 m from earlier guesses, and free of peds and
                // vehicles within 2.5 m.
                if (distFromCop < 100.0f && distFromCop >= minDist && distFromPlayer < maxDistFromPlayer && !Helpers.IsInRangeOfStreet(pos, 9.0f, 3.0f) && 
                    Math.Abs(pos.Z - LastSawPlayer.Z) < 5.0f && GetDistanceToClosestGuess(pos) > 25 &&
                    IsAreaClear(pos, 2.5f))
                {
                    validPos = true;
                }
                else if (numTries == 500)
                {
                    minDist *= 1.5f;
                    maxDist *= 1.5f;
                }
            } while (numTries < 1000 && !validPos);

            // On success the guess is recorded and becomes the new target, and the search counters
            // start over. On failure nothing changes.
            if (validPos)
            {
                guessList.Add(pos);
                LastSawPlayer = pos;
                GoToLocationOnFoot(LastSawPlayer);
                lostEnRouteTicks = stuckTicks = 0;
            }
        }
        private void GuessPlayerCoordInCar()
        {
            Vector3 pos;

            // Cars search a wider ring, 75 to 150 m plus 5 m per stuck call. The street snap can
            // move the point off that ring.
            float minDist = 75.0f + stuckTicks * 5;
            float maxDist = 150.0f + stuckTicks * 5;
            bool validPos = false;

            int numTries = 0;
            do
            {
                numTries++;
                pos = GetCoordAround(LastSawPlayer, minDist, maxDist);
                pos = World.GetNextPositionOnStreet(pos);
                float distFromLastSaw = pos.DistanceTo(LastSawPlayer);
                float distFromSawPlayerFrom = pos.DistanceTo(sawPlayerFrom);
                float distFromPlayer = pos.DistanceTo(Main.PlayerPed.Position);
                float distFromCop = pos.DistanceTo(cop.Ped.Position);
                float maxDistFromPlayer = distFromCop + 25.0f * (NumGuesses + 1);

                // A guess must lie beyond the last sighting as seen from the vantage point, stay
                // within 25 m per guess of the real player's reach, and be at least 50 m from
                // earlier guesses.
                if (distFromLastSaw < distFromSawPlayerFrom && distFromPlayer < maxDistFromPlayer && GetDistanceToClosestGuess(pos) >= 50.0f)
                {
                    validPos = true;
                }
                else if (numTries == 500)
                {
                    minDist *= 1.5f;
                    maxDist *= 1.5f;
                }
            } while (numTries < 1000 && !validPos);

            if (validPos)
            {
                guessList.Add(pos);
                LastSawPlayer = pos;
                GoToLocationInCar(LastSawPlayer);
                lostEnRouteTicks = stuckTicks = 0;
            }
        }
        /// <summary>
        /// Both bounds are truncated to whole metres before picking a random distance along a
        /// random heading from pos.
        /// </summary>
        private Vector3 GetCoordAround(Vector3 pos, float minRange, float maxRange)
        {
            float distance = Helpers.GetRandomNum((int)minRange, (int)maxRange);
            Vector3 direction = Helper.HeadingToDirection(Helpers.GetRandomNum(0, 360));
            return pos + direction * distance;
        }
        private bool IsAreaClear(Vector3 pos, float range)
        {
            Ped[] nearbyPeds = Helpers.GetPeds(pos, range);
            Vehicle[] nearbyVehs = Helpers.GetVehicles(pos, range);

            // Handles that no longer exist are ignored, so only live peds or vehicles make the
            // area count as occupied.
            return !nearbyPeds.Any(Game.Exists) && !nearbyVehs.Any(Game.Exists);
        }
        private float GetDistanceToClosestGuess(Vector3 guessPos)
        {
            // With no guesses the result is float.MaxValue, so the first guess always passes the
            // spacing test.
            if(guessList.Count > 0)
            {
                return guessList.Select(guessPos.DistanceTo).Min();
            }
            else
            {
                return float.MaxValue;
            }
        }

        private void GiveUp()
        {
            // The mission requirement is released unless PreventCopDeletion is set.
            if (!Main.INI.PreventCopDeletion)
            {
                cop.Ped.isRequiredForMission = false;
            }
            
            // A seated passenger matches neither branch and keeps his status. The cleanup below
            // still runs for him.
            if (!cop.Ped.isSittingInVehicle()) // on foot
            {
                Function.Call("SET_CURRENT_CHAR_WEAPON", cop.Ped, 0, 1);
                cop.Ped.Task.WanderAround();
                cop.Status = CopActivity.Strolling;
            }
            else if (Game.Exists(cop.Ped.CurrentVehicle) && Helpers.IsDriver(cop.Ped, cop.Ped.CurrentVehicle))// driving
            {
                cop.Car.SirenActive = false;
                cop.Ped.Task.CruiseWithVehicle(cop.Ped.CurrentVehicle, 15.0f, true);
                cop.Status = CopActivity.Driving;
            }
            guessList.Clear();
            cop.Ped.SetPathfinding(false, false, false);
            // Restores the default move speed that DetermineMoveSpeed may have changed, and clears
            // InProgress last.
            Function.Call("SET_CHAR_MOVE_ANIM_SPEED_MULTIPLIER", cop.Ped, 1f);
            InProgress = false;
        }

        /// <summary>
        /// The leading cop continues. With no interrogation running, a cop starts one only if the
        /// player is slower than 5 and not ragdolled. A cop arriving during another cop's
        /// interrogation watches instead.
        /// </summary>
        private void PerformInterrogation()
        {
            if (cop.Status == CopActivity.Interrogating)
            {
                LeadInterrogation();
            }
            else if (!Main.CopMgr.InterrogationInProgress)
            {
                if (Main.PlayerState.Speed < 5.0f && !Main.PlayerPed.isRagdoll) // If player isn't getting away
                {
                    if (cop.Alert.Indicator != null)
                    {
                        cop.Alert.Indicator.Update();
                    }
                    LeadInterrogation();
                }
            }
            else if (Main.CopMgr.InterrogationInProgress) // another cop in interrogating
            {
                cop.Status = CopActivity.WatchingInterrogation;
                TurnToPlayerWithoutInterruptingAnim();
                cop.InterrogationTicks++;
            }
        }
        /// <summary>
        /// The first call sets things up. It freezes the player, takes control away and blocks the
        /// script, for 2850 ms in a vehicle or 1600 ms on foot, before giving control back. Later
        /// calls play the scripted step matching InterrogationTicks.
        /// </summary>
        private void LeadInterrogation()
        {
            if (!Game.Exists(cop.Ped))
            {
                return;
            }
            Function.Call("SWITCH_PED_TO_ANIMATED", cop.Ped, 1);
            if (!Game.Exists(Main.CopMgr.InterrogationRadio))
            {
                Main.CopMgr.CreateInterrogationRadio(cop.Ped);
            }

            if (cop.Status != CopActivity.Interrogating)
            {
                cop.Status = CopActivity.Interrogating;
                Main.CopMgr.InterrogationInProgress = true;
                Main.PlayerPed.Task.ClearAll();
                Main.PlayerPed.FreezePosition = true;
                Function.Call("SET_CAMERA_CONTROLS_DISABLED_WITH_PLAYER_CONTROLS", 0);
                Game.LocalPlayer.CanControlCharacter = false;
                Function.Call("SET_CURRENT_CHAR_WEAPON", cop.Ped, 0, 1);
                cop.Ped.CancelAmbientSpeech();
                cop.Ped.Task.ClearAll();
                cop.Ped.Task.TurnTo(Main.PlayerPed);
                TurnToPlayerWithoutInterruptingAnim();
                Game.WaitInCurrentScript(100);

                // The opening line depends on prior progress. From 0 the count goes to 1. From 1
                // to 7 it jumps to 7 and then 8 after the increment below, which skips the
                // repeated ID request. Beyond 7 it jumps to 22, so the arrest at 28 comes five
                // calls later.
                if (cop.InterrogationTicks <= 7) // Cop questions player
                {
                    cop.Ped.SayAmbientSpeech("ASK_FOR_ID");
                    if (cop.InterrogationTicks > 0)
                    {
                        cop.InterrogationTicks = 7;
                    }
                }
                else // Cop is looking for more aggro. this is at the end of interrogation. (failed)
                {
                    cop.InterrogationTicks = 22;
                    cop.Ped.SayAmbientSpeech("INTIMIDATE");
                }
                
                
                if (Main.PlayerPed.isSittingInVehicle())
                {
                    Main.PlayerState.Activity = PlayerActivity.PulledOver;
                    Game.WaitInCurrentScript(250);
                    Main.PlayerPed.Task.TurnTo(cop.Ped);
                    Game.WaitInCurrentScript(2500);
                }
                else
                {
                    // A player on foot within 10 m of his last vehicle is also treated as pulled
                    // over, which enables the traffic remark on step 2.
                    if(Game.Exists(Game.LocalPlayer.LastVehicle))
                    {
                        if(Main.PlayerPed.Position.DistanceTo(Game.LocalPlayer.LastVehicle.Position) < 10.0f)
                        {
                            Main.PlayerState.Activity = PlayerActivity.PulledOver;
                        }
                    }
                    Game.WaitInCurrentScript(500);
                    Main.PlayerPed.Task.TurnTo(cop.Ped);
                    Game.WaitInCurrentScript(1000);
                }
                Main.PlayerPed.FreezePosition = false;
                Function.Call("SET_CAMERA_CONTROLS_DISABLED_WITH_PLAYER_CONTROLS", 1);
                Game.LocalPlayer.CanControlCharacter = true;
            }
            else
            {
                TurnToPlayerWithoutInterruptingAnim();

                switch (cop.InterrogationTicks) // animations & speeches
                {
                    case 2:
                        // Only the first flagged crime, in enum order, gets a remark. The break
                        // after the inner switch leaves the foreach. Clearing the activity makes
                        // sure the remark is given once.
                        if (Main.PlayerState.Activity == PlayerActivity.PulledOver) // Speed check
                        {
                            Main.PlayerState.Activity = PlayerActivity.None;
                            foreach (TrafficCrime crime in Enum.GetValues(typeof(TrafficCrime)))
                            {
                                if (cop.Alert.RecklessCrimes[(int)crime])
                                {
                                    switch (crime)
                                    {
                                        case TrafficCrime.RanLight:
                                        case TrafficCrime.OffRoad:
                                        case TrafficCrime.WrongWay:
                                        case TrafficCrime.HitPed:
                                        case TrafficCrime.HitCar:
                                        case TrafficCrime.HitWall:
                                        case TrafficCrime.HitObject:
                                            cop.Ped.SayAmbientSpeech("PULLED_OVER_RECKLESS");
                                            break;
                                        case TrafficCrime.Speeding:
                                            cop.Ped.SayAmbientSpeech("PULLED_OVER_SPEEDING");
                                            break;
                                        case TrafficCrime.CarDamage:
                                            cop.Ped.SayAmbientSpeech("PULLED_OVER_DAMAGED");
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                }
                            }
                        }
                        break;
                    case 7:
                        cop.Ped.SayAmbientSpeech("ASK_FOR_ID");
                        break;
                    case 14:
                    case 21:
                        Game.WaitInCurrentScript(400);
                        cop.Ped.SayAmbientSpeech("INTIMIDATE");
                        break;
                    case 9:
                    case 23:
                        AnimationSet animSet = new AnimationSet("cop_search_idles");
                        cop.Ped.Task.PlayAnimation(animSet, "idle_answer_radio_a", 1.0f);
                        break;
                    // Step 28 ends the sequence by failing the interrogation.
                    case 28:
                        cop.Ped.SayAmbientSpeech("PLACE_HANDS_ON_HEAD");
                        Main.CopMgr.FailInterrogation();
                        break;
                    default:
                        break;
                }
            }
            cop.InterrogationTicks++;
        }
        /// <summary>
        /// Setting a desired heading instead of issuing a turn task lets the cop face the player
        /// without cancelling a playing animation.
        /// </summary>
        private void TurnToPlayerWithoutInterruptingAnim()
        {
            Vector3 dir = (Vector3.Normalize(Main.PlayerPed.Position - cop.Ped.Position));
            float heading = dir.ToHeading();
            Function.Call("SET_CHAR_DESIRED_HEADING", cop.Ped, heading);
        }

    }
}
