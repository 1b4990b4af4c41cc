/*
 * Tracks one police ped for the warrant system. The ped constructor attaches an alert indicator
 * and records whether the ped starts as driver or passenger. Update refreshes the distance to the
 * player and line of sight both ways, and while the player has no wanted level it also keeps the
 * cop's vehicle and cruise task current. CheckHasSpotted turns repeated sightings into a random
 * roll built from a face, vehicle or weapon chance plus warrant, distance, speed, night and rain
 * terms. A successful roll calls SpotPlayer, which raises the alert and writes to the shared
 * Warrant and ChaseManager. UpdateInvestigation starts, runs or drops an Investigation, and
 * player, vehicle and settings are read from Main's static fields.
 */
using GTA;
using GTA.Native;
using System;

namespace ArrestWarrant
{
    public class Cop
    {
        public Ped Ped { get; set; }
        public Alert Alert { get; private set; }
        public CopActivity Status { get; set; }
        /// <summary>
        /// Starts at float.MaxValue, so the first UpdatePositionalStats can never report the
        /// distance as growing.
        /// </summary>
        public float Distance { get; private set; }
        /// <summary>
        /// Compares only against the value from the previous UpdatePositionalStats call, not
        /// against a longer trend.
        /// </summary>
        public bool IsDistanceGrowing { get; private set; }
        /// <summary>
        /// Whether the cop sees the player, as opposed to IsVisibleToPlayer, which is whether the
        /// player is facing the cop; a face check needs both to be true.
        /// </summary>
        public bool CanSeePlayer { get; private set; }
        public bool HasIdentified { get; private set; }
        public Vehicle Car { get; private set; }
        /// <summary>
        /// Only refreshed while the ped exists, so after the ped vanishes this keeps its last known
        /// position.
        /// </summary>
        public Vector3 LastExisted { get; private set; }
        public int MissingTicks { get; set; }
        public Investigation Investigation { get; private set; }
        public int InvestigationTicks { get; set; }
        public int InterrogationTicks { get; set; }
        public bool IsVisibleToPlayer { get; private set; }

        /// <summary>
        /// Counts consecutive MarkAsRequiredIfMoving calls in which the cop was moving; it drops
        /// back to zero as soon as one call sees it stopped.
        /// </summary>
        private int movementTicks;
        /// <summary>
        /// These three count consecutive sightings for CheckHasSpotted, and all of them are zeroed
        /// whenever CanSeePlayer is false.
        /// </summary>
        private int seenFaceTicks;
        private int seenFaceCloseTicks;
        private int seenVehicleTicks;

        /// <summary>
        /// Leaves Ped, Alert and Car null; only the Ped overload creates the Alert that Reset,
        /// Update and the spot checks dereference.
        /// </summary>
        public Cop()
        {
            Status = CopActivity.None;
            Distance = float.MaxValue;
            CanSeePlayer = HasIdentified = false;
            MissingTicks = InterrogationTicks = 0;
            movementTicks = 0;
            IsDistanceGrowing = false;
            IsVisibleToPlayer = false;
            seenFaceTicks = seenFaceCloseTicks = seenVehicleTicks = 0;
        }

        public Cop(Ped p) : this()
        {
            this.Ped = p;
            this.Alert = new Alert(this);
            Alert.CreateIndicator();

            // Car is only captured when the ped is already seated, and the driver seat decides
            // between Driving and Passenger.
            if (p.isSittingInVehicle() && Game.Exists(p.CurrentVehicle))
            {
                Car = p.CurrentVehicle;
                if (Helpers.IsDriver(Ped, Car))
                {
                    Status = CopActivity.Driving;
                }
                else
                {
                    Status = CopActivity.Passenger;
                }
            }
            else
            {
                Car = null;
                Status = CopActivity.None;
            }

            LastExisted = p.Position;
        }

        /// <summary>
        /// Pins the cop once it has moved on three consecutive calls. With speed 1 each time the
        /// counter goes 0→1→2→3, and the fourth call sees 3, marks the cop and resets the counter.
        /// The count test comes before the speed test, so that fourth call marks the cop even if it
        /// has stopped by then. Cops already required or responding to an event are skipped.
        /// </summary>
        public void MarkAsRequiredIfMoving()
        {
            if (Game.Exists(Ped) && !Ped.isRequiredForMission && !IsRespondingToEvent())
            {
                float speed;
                // A driver is measured by the car's speed; a passenger or a cop on foot by the sum
                // of its own X and Y velocity.
                if (Game.Exists(Car) && Helpers.IsDriver(Ped, Car))
                {
                    speed = Car.Speed;
                }
                else
                {
                    speed = Math.Abs(Ped.Velocity.X) + Math.Abs(Ped.Velocity.Y);
                }
                
                if (movementTicks >= 3)
                {
                    MarkAsRequired();
                    movementTicks = 0;
                }
                else if (speed > 0.05f)
                {
                    movementTicks++;
                }
                else
                {
                    movementTicks = 0;
                }
            }
        }

        public void MarkAsRequired()
        {
            if (!Game.Exists(Ped))
            {
                return;
            }
            Ped.isRequiredForMission = true;
            Ped.isRequiredForMission = false;
            Ped.isRequiredForMission = true;

            // With no wanted level and no investigation, a cop with a car is sent cruising at 15
            // and one without a car is set to Strolling. An investigating cop keeps its current
            // task.
            if (Game.LocalPlayer.WantedLevel == 0 && Status != CopActivity.Investigating)
            {
                if (Game.Exists(Car))
                {
                    Ped.Task.CruiseWithVehicle(Car, 15f, true);
                }
                else
                {
                    Status = CopActivity.Strolling;
                }
            }
            Ped.BlockPermanentEvents = false;
            Ped.RelationshipGroup = GTA.RelationshipGroup.Cop;
        }

        /// <summary>
        /// Undoes what the other methods set: it deletes the indicator, drops the investigation,
        /// releases the mission flag, turns off the siren, restores the move speed multiplier and
        /// pathfinding, sets the status to None and clears reckless crimes. If the ped stops
        /// existing partway through, the steps already done stay applied, the cop is queued in the
        /// missing list and false is returned.
        /// </summary>
        public bool Reset()
        {
            try
            {
                if (Alert.Indicator != null)
                {
                    Alert.Indicator.Delete();
                }
                Investigation = null;
                if (Ped.isRequiredForMission)
                {
                    Ped.isRequiredForMission = false;
                }
                if (Ped.isSittingInVehicle() && Game.Exists(Car))
                {
                    Car.SirenActive = false;
                }
                Function.Call("SET_CHAR_MOVE_ANIM_SPEED_MULTIPLIER", Ped, 1f);
                Ped.SetPathfinding(false, false, false);
                Ped.BlockPermanentEvents = false;
                Status = CopActivity.None;
                Alert.ResetRecklessCrimes();
                return true;
            }
            catch (NonExistingObjectException)
            {
                Main.CopMgr.AddToMissingCopList(this);
                return false;
            }
        }

        /// <summary>
        /// Forces any positive alert level to 5 and clears identification before the full Reset.
        /// Reset's return value is ignored here, so a missing ped is only queued.
        /// </summary>
        public void ResetForTicket()
        {
            Alert.ResetTickCounters();
            HasIdentified = false;
            if (Alert.Level > 0)
            {
                Alert.ForceSet(5, true);
            }
            Reset();
        }

        /// <summary>
        /// Positions are refreshed before vision, because the secondary vision rolls in
        /// UpdateVision use the current Distance.
        /// </summary>
        public void Update()
        {
            UpdatePositionalStats();
            UpdateVision();
            if (Game.LocalPlayer.WantedLevel == 0)
            {
                UpdateVehicle();
                if (Game.Exists(Car) && Game.Exists(Ped) && Investigation == null && !IsRespondingToEvent())
                {
                    WanderInVehicle();
                }
            }
        }

        /// <summary>
        /// Adopts the ped's current vehicle as Car unless it is the player's vehicle. Car keeps the
        /// last vehicle after the ped leaves it, which WanderInVehicle relies on.
        /// </summary>
        private void UpdateVehicle()
        {
            if (Game.Exists(Ped) && Game.Exists(Ped.CurrentVehicle))
            {
                if (!Game.Exists(Main.PlayerVehicle) || Main.PlayerVehicle != Ped.CurrentVehicle)
                {
                    Car = Ped.CurrentVehicle;
                    if (Investigation == null)
                    {
                        Car.SirenActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Only reached when Car exists. A cop on foot within 100 of its car gets a cruise task
        /// with it, and one farther away gets nothing. A seated driver cruises only when the cop
        /// manager reports every cop aboard; otherwise its tasks are cleared and it waits for
        /// passengers.
        /// </summary>
        private void WanderInVehicle()
        {
            if (!Game.Exists(Ped.CurrentVehicle)) 
            {
                if (Ped.Position.DistanceTo(Car.Position) < 100f)
                {
                    Ped.Task.CruiseWithVehicle(Car, 15f, true);
                }
            }
            else if (Ped.isSittingInVehicle())
            {
                if (Helpers.IsDriver(Ped, Car))
                {
                    if (Main.CopMgr.AreAllCopsAboard(Car))
                    {
                        Ped.Task.CruiseWithVehicle(Car, 15f, true);
                        Status = CopActivity.Driving;
                    }
                    else
                    {
                        Status = CopActivity.WaitingForPassenger;
                        Ped.Task.ClearAll();
                    }
                }
                else
                {
                    Status = CopActivity.Passenger;
                }
            }
        }

        private void UpdatePositionalStats()
        {
            if (!Game.Exists(Ped))
            {
                return;
            }
            float oldDistance = Distance;
            Distance = Ped.Position.DistanceTo(Main.PlayerPed.Position);
            IsDistanceGrowing = Distance > oldDistance;
            LastExisted = Ped.Position;
        }

        /// <summary>
        /// IsVisibleToPlayer is set before the ragdoll check, so it stays current even while the
        /// cop is knocked down. When the front view fails, a random secondary vision check can
        /// still set CanSeePlayer, but only while the player has no wanted level.
        /// </summary>
        private void UpdateVision()
        {
            if (!Game.Exists(Ped))
            {
                CanSeePlayer = IsVisibleToPlayer = false;
            }
            else
            {
                IsVisibleToPlayer = Helpers.CanCharSeeCharInFront(Main.PlayerPed, Ped);

                if (Ped.isRagdoll || Ped.isGettingUp)
                {
                    CanSeePlayer = false;
                    return;
                }

                if (Helpers.CanCharSeeCharInFront(Ped, Main.PlayerPed))
                {
                    SetCanSeePlayer();
                }
                else
                {
                    CanSeePlayer = false;
                    
                    if (Game.LocalPlayer.WantedLevel == 0)
                    {
                        // Within 5 ticks of losing the player, the roll uses chance 100, so it
                        // succeeds whenever the player is within Alert.Level + 10 and spotted. An
                        // investigation past 5 lost ticks falls through to the in-vehicle branch
                        // below.
                        if (Investigation != null && Investigation.LostPlayerTicks < 5)
                        {
                            if (IsPlayerInSecondaryVision(Alert.Level + 10, 100))
                            {
                                SetCanSeePlayer();                            
                            }
                        }    
                        else if (Ped.isSittingInVehicle() && Ped.isAliveAndWell)
                        {
                            // At yellow or above, the range is Alert.Level and the chance is 80
                            // minus distance, so a cop 30 away has 50%. Below yellow, the range is
                            // 30 and the chance is 35 minus distance plus level, so at distance 20
                            // and level 0 the chance is 15%.
                            if (Alert.Level >= AlertLevel.YELLOW)
                            {
                                if (IsPlayerInSecondaryVision(Alert.Level, 80 - (int)Distance))
                                {
                                    SetCanSeePlayer();
                                }
                            }
                            else if (IsPlayerInSecondaryVision(30, 35 - (int)Distance + Alert.Level))
                            {
                                SetCanSeePlayer();
                            }                        
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Also tells the running investigation that the player was seen.
        /// </summary>
        public void SetCanSeePlayer()
        {
            CanSeePlayer = true;
            if (Investigation != null)
            {
                Investigation.SetSawPlayer();
            }
        }

        /// <summary>
        /// The range is capped at 80 whatever maxDistance is. A chance of 0 or below never succeeds
        /// and 100 or above always does. The random number is drawn only after the distance,
        /// existence and sight checks pass.
        /// </summary>
        public bool IsPlayerInSecondaryVision(float maxDistance, int chance)
        {
            return Distance <= maxDistance && Distance <= 80 && Game.Exists(Ped) && Helpers.CanCharSeeChar(Ped, Main.PlayerPed) && Helpers.GetRandomNum(1, 100) <= chance;
        }

        /// <summary>
        /// Rolls for one kind of sighting. Face rolls need the cop not yet identified, the player
        /// facing the cop and seenFaceTicks reaching FaceID_MinSecs. Vehicle rolls are skipped when
        /// the vehicle is already wanted at the current level, or when there is no wanted level and
        /// the cop is not investigating. Example: a face chance of 20 at distance 40 loses 40/5 =
        /// 8, so with no other weights the roll succeeds on 1–12 of 100.
        /// </summary>
        public void CheckHasSpotted(SpotType thingSeen)
        {
            if (!Game.Exists(Ped) || Ped.isDead)
            {
                return;
            }
            else if (!CanSeePlayer)
            {
                seenFaceTicks = 0;
                seenFaceCloseTicks = 0;
                seenVehicleTicks = 0;
                return;
            }

            // Held as a long, so adding weights to the Int32.MaxValue an interrogating cop gets
            // for weapons cannot overflow; that roll succeeds unless the penalties exceed it. An
            // unrecognized SpotType starts at 0.
            long chance = 0;

            if (thingSeen == SpotType.Face)
            {
                if (HasIdentified) 
                {
                    return; // PERF
                }
                else if (!IsVisibleToPlayer)
                {
                    seenFaceTicks = 0;
                    return;
                }
                else if (++seenFaceTicks < Main.INI.FaceID_MinSecs)
                {
                    return;
                }
                chance = GetFaceSpotChance();
            }
            else if (thingSeen == SpotType.Vehicle)
            {
                if (Main.PlayerState.WantedVehicle && Game.LocalPlayer.WantedLevel == Main.Warrant.GetVehicleWantedLevel(Main.PlayerVehicle))
                {
                    return; // PERF
                }
                else if (Game.LocalPlayer.WantedLevel == 0 && Status != CopActivity.Investigating)
                {
                    return; // PERF
                }
                else if (++seenVehicleTicks < Main.INI.VehicleID_MinSecs)
                {
                    return;
                }
                chance = GetVehicleSpotChance();
            }
            else if(thingSeen == SpotType.Weapon)
            {
                if (Game.Exists(Ped) && !Ped.isAliveAndWell)
                {
                    return;
                }
                chance = GetWeaponSpotChance();
            }
            
            if (Main.Warrant.Rating >= Main.INI.StarsToRecognizeFace)
            {
                chance += Main.Warrant.Rating * 3;
            }

            // The float is truncated before dividing, so a distance of 47.8 costs 47 / 5 = 9.
            chance -= ((int) Distance / 5);

            // Applies only when the cop is in a vehicle and the player is on foot; a speed of 19.9
            // costs 19 / 4 = 4.
            if (Game.Exists(Ped.CurrentVehicle) && !Game.Exists(Main.PlayerVehicle))
            {
                chance -= (int)Ped.CurrentVehicle.Speed / 4;
            }
            if (Main.World.IsNight)
            {
                chance += Main.INI.Weight_Night;
            }
            if (Main.World.IsRaining)
            {
                chance += Main.INI.Weight_Rain;
            }

            if (Helpers.GetRandomNum(1, 100) <= chance)
            {
                SpotPlayer(thingSeen);
            }
        }

        /// <summary>
        /// Example: the player is on foot with a rating below StarsToRecognizeFace and no wanted
        /// level, 10 away on the third close call. seenFaceCloseTicks is 2, which adds 6, and being
        /// on foot adds 15, giving 21 before the multiplier. The close bonus starts only on the
        /// third call because the counter is raised after its test. It is not zeroed when the cop
        /// moves beyond 15, only when sight is lost.
        /// </summary>
        private int GetFaceSpotChance()
        {
            int chance = 0;

            if (Game.Exists(Ped) && !Ped.isAliveAndWell)
            {
                chance -= 10;
            }

            chance += Game.LocalPlayer.WantedLevel;

            if (Distance < 15)
            {
                if (seenFaceCloseTicks > 1)
                {
                    chance += seenFaceCloseTicks * 3;
                }
                seenFaceCloseTicks++;
            }
            // The +9 for a player in a vehicle is cancelled once the truncated vehicle speed
            // reaches 36.
            if (Main.PlayerPed.isSittingInVehicle() && Game.Exists(Main.PlayerVehicle))
            {
                chance += 9;
                chance -= (int)Main.PlayerVehicle.Speed / 4;
            }
            else if (Main.Warrant.Rating < Main.INI.StarsToRecognizeFace)
            {
                chance += 15;
            }
            else
            {
                chance += 21;
            }

            return (int)(chance * Main.INI.FaceID_ChanceMultiplier);
        }

        /// <summary>
        /// Starts at 5 plus the sightings beyond VehicleID_MinSecs, which is 0 on the first
        /// eligible roll. Example: two extra ticks, a vehicle wanted level of 3 and speed 20 give 5
        /// + 2 + 6 − 5 = 8 before the multiplier. A high alert with no wanted level adds twice its
        /// recorded level.
        /// </summary>
        private int GetVehicleSpotChance()
        {
            int chance = 0;

            chance += 5;
            chance += (seenVehicleTicks - Main.INI.VehicleID_MinSecs);

            if (Main.PlayerState.WantedVehicle)
            {
                int vehicleWantedLevel = Main.Warrant.GetVehicleWantedLevel(Main.PlayerVehicle); 
                if (vehicleWantedLevel > 1)
                {
                    chance += (2 * vehicleWantedLevel);
                }
            }
            chance -= (int)Main.PlayerVehicle.Speed / 4;
            
            if (Game.Exists(Ped) && !Ped.isAliveAndWell)
            {
                chance -= 10;
            }
            if (Game.LocalPlayer.WantedLevel == 0 && Main.Chase.HighAlertSecs > 0)
            {
                chance += 2 * Main.Chase.HighAlertWantedLevel;
            }

            return (int)(chance * Main.INI.VehicleID_ChanceMultiplier);
        }

        /// <summary>
        /// An interrogating cop always spots the weapon. Otherwise the chance is the alert level /
        /// 10 plus a per-class setting; the gun class comes from the model volume (below 0.02,
        /// below 0.04, or larger). A volume of 0, which GetWeaponVolume also returns on failure,
        /// adds nothing. Example: level 50 with a medium gun set to 10 gives 15, or 30 while aiming
        /// under a ×2 multiplier.
        /// </summary>
        private int GetWeaponSpotChance()
        {
            if (Status == CopActivity.Interrogating)
            {
                return Int32.MaxValue;
            }

            int chance = Alert.Level / 10;

            if (Main.PlayerPed.Weapons.Current == Main.PlayerPed.Weapons.AnyThrown)
            {
                chance += Main.INI.SpotChancePerSec_Explosive;
            }
            else
            {
                float volume = Helpers.GetWeaponVolume(Main.PlayerPed.Weapons.Current);

                if (volume > 0)
                { 
                    if (volume < 0.02f) // Small guns
                    {
                        chance += Main.INI.SpotChancePerSec_SmallGun;
                    }
                    else if (volume < 0.04f)
                    {
                        chance += Main.INI.SpotChancePerSec_MediumGun;
                    }
                    else
                    {
                        chance += Main.INI.SpotChancePerSec_LargeGun;
                    }
                }
            }

            if (Game.isGameKeyPressed(GameKey.Aim))
            {
                chance = (int)(chance * Main.INI.SpotChancePerSec_AimingMultiplier);
            }

            return chance;
        }

        /// <summary>
        /// Any running interrogation is aborted first, for every kind of sighting.
        /// </summary>
        public void SpotPlayer(SpotType thingSeen)
        {
            if (!Game.LocalPlayer.CanControlCharacter || !Game.Exists(Ped))
            {
                return;
            }
            ChaseManager chase = Main.Chase;
            Warrant warr = Main.Warrant;
            Main.CopMgr.AbortInterrogation();

            if (thingSeen == SpotType.Face)
            {
                HasIdentified = true;
                Alert.ForceSet(AlertLevel.FULL, true);
                chase.AddCopID();
            }
            else if (thingSeen == SpotType.Vehicle && Game.Exists(Main.PlayerVehicle))
            {
                // The message says "new" unless the vehicle was already wanted at or above the
                // current wanted level. In that case its stored stars are given back through
                // GiveStars, and the message says "past".
                string wantedStar = "new ";
                
                if (!Main.PlayerState.WantedVehicle)
                {
                    // A vehicle that is already in the Vehicles dictionary while the player is not
                    // in the wanted state is left unchanged.
                    if (!warr.Vehicles.ContainsKey(Main.PlayerVehicle))
                    {
                        warr.AddWantedVehicle(Main.PlayerVehicle, Game.LocalPlayer.WantedLevel);
                    }
                }
                else if (Game.LocalPlayer.WantedLevel > warr.GetVehicleWantedLevel(Main.PlayerVehicle))
                {
                    warr.SetVehicleWantedLevel(Main.PlayerVehicle, Game.LocalPlayer.WantedLevel);
                }
                else
                {
                    chase.GiveStars(warr.GetVehicleWantedLevel(Main.PlayerVehicle));
                    wantedStar = "past ";
                } 
                if (Main.INI.ShowMsg_VehicleIdentified)
                {
                    Main.HUD.ShowMsgAndWait("Vehicle identified for " + wantedStar + chase.PeakWantedLevel + "-star crime");
				}
            }
            else if (thingSeen == SpotType.Weapon && Ped.isAliveAndWell)
            {
                if (Main.INI.ShowMsg_CrimeSpotted)
                {
                    Main.HUD.ShowCrime("Illegal Weapon");
                }

                // Wait a bit to make it less obvious that the cops were identifying the weapon.
                Game.WaitInCurrentScript(500);
                // The ped is checked again because it can stop existing during the 500 ms wait.
                if (Game.Exists(Ped))
                {
                    Ped.Task.ClearAll();
                    Ped.Task.TurnTo(Main.PlayerPed);
                    Ped.SayAmbientSpeech("SPOT_WEAPON");
                }
                Alert.ForceSet(AlertLevel.FULL, true);
                Game.WaitInCurrentScript(2000);

                // Checked after the 2000 ms wait, so a wanted level gained in the meantime stops
                // both star grants.
                if (Game.LocalPlayer.WantedLevel == 0)
                {
                    if (chase.HighAlertSecs > 0)
                    {
                        chase.ResumePrevious();
                    }
                    else
                    {
                        chase.GiveStars(1);
                    }
                }
            }
        }

        public void ForceSetHasIdentified(bool hasIdentified)
        {
            HasIdentified = hasIdentified;
        }

        /// <summary>
        /// Status is set first because MarkAsRequired skips its cruise and strolling branch for an
        /// investigating cop. A ped that is already required is not passed through MarkAsRequired
        /// again.
        /// </summary>
        public void MarkAsInvestigating()
        {
            Status = CopActivity.Investigating;
            Ped.SetPathfinding(true, true, true);

            if (!Ped.isRequiredForMission)
            {
                MarkAsRequired();
            }
        }

        /// <summary>
        /// The new investigation belongs to this cop and copies the other one's last sighting and
        /// guess count, passing false where UpdateInvestigation passes true.
        /// </summary>
        public void InheritInvestigation(Investigation investigationToInherit)
        {
            this.Investigation = new Investigation(this, investigationToInherit.LastSawPlayer, investigationToInherit.NumGuesses, false);
        }

        /// <summary>
        /// Opens an investigation at the player's current position with 0 guesses when the alert is
        /// at least yellow and the cop either sees the player or has a rising alert. A finished
        /// investigation is set to null, so a later call can open a new one.
        /// </summary>
        public void UpdateInvestigation()
        {
            if (Investigation == null)
            {
                if (Alert.Level >= AlertLevel.YELLOW && (CanSeePlayer || Alert.Status == AlertStatus.Rising))
                {
                    Investigation = new Investigation(this, Main.PlayerPed.Position, 0, true);
                }
            }
            else
            {
                if (Investigation.InProgress)
                {
                    Investigation.Perform();
                }
                else
                {
                    Investigation = null;
                }
            }
        }

        /// <summary>
        /// MarkAsRequiredIfMoving and Update both skip a cop for which this returns true.
        /// </summary>
        private bool IsRespondingToEvent()
        {
            return Function.Call<bool>("IS_CHAR_RESPONDING_TO_ANY_EVENT", Ped);
        }
    }
}
