/*
 * Tracks how suspicious one cop is of the player as an integer level, which Update caps at
 * AlertLevel.FULL, along with its peak and its latest change. Each Update, a cop that sees the
 * player at full alert may act through CheckIfWitnessingCrime by awarding a star, resuming a chase
 * or spotting the face, and this ends the tick. Otherwise alert from running, bumping, following,
 * weapons, bodies, reckless driving and surroundings is summed, scaled by INI multipliers and
 * added, or the level drains toward a floor. CalculateRecklessDrivingAlert is called separately;
 * it builds a pending traffic score and crime flags, and the next Update uses them.
 */
using System;
using System.Linq;
using GTA;
using GTA.Native;

namespace ArrestWarrant
{
    /// <summary>
    /// Holds the alert state of one Cop, which Cop and its AlertIndicator read. Game and chase
    /// state come from the static Main members, not from parameters.
    /// </summary>
    public class Alert
    {
        #region Variables
        /// <summary>
        /// Backing field. Assign through Level so that Change stays in step with it.
        /// </summary>
        private int level;
        private Cop cop;
        /// <summary>
        /// Set when this cop saw or heard a knockdown in the latest on-foot update. At full alert
        /// it can trigger a star when Bumping_FullAlertWanted is on.
        /// </summary>
        private bool sawBump;
        /// <summary>
        /// Pending reckless-driving score. CalculateRecklessDrivingAlert only raises it, and
        /// GetUnweightedAlert adds it once and then zeroes it.
        /// </summary>
        private int recklessAlert;
        /// <summary>
        /// Counts full-alert ticks in which the player moves faster than 4. Evading police needs
        /// five of them.
        /// </summary>
        private int fullyAlertTicks;
        /// <summary>
        /// Proximity counter for following too closely. It grows by 1 or 2 per tick and is cleared
        /// only by ResetTickCounters.
        /// </summary>
        private int nearbyTicks;
        /// <summary>
        /// Speech gates, so that BUMP and REPORT_MVA are not repeated every tick.
        /// </summary>
        private int ticksSinceSawBump;
        private int ticksSinceSawMVA;
        #endregion

        #region Alert Properties
        public int Level
        {
            get { return level; }
            private set
            {
                // Every assignment records its delta, so Status reports the most recent change.
                // Update zeroes Change after its existence check, so a tick with no Level change
                // reads Steady.
                Change = value - level;
                level = value;
            }
        }
        /// <summary>
        /// Highest level reached, unless ForceSet lowered it. It picks the drain floor, adds
        /// lingering suspicion and raises the chance of glancing at the player.
        /// </summary>
        public int Peak { get; private set; }
        public int Change { get; private set; }
        public AlertStatus Status
        {
            get
            {
                if (Change > 0) { return AlertStatus.Rising; }
                else if (Change < 0) { return AlertStatus.Draining; }
                else { return AlertStatus.Steady; }
            }
        }
        public AlertIndicator Indicator { get; private set; }
        /// <summary>
        /// Ticks spent watching the player without any gain while Peak is below FULL. Any gain
        /// resets it to 0.
        /// </summary>
        public int TicksSeenWithoutAlert { get; private set; }
        public bool IsLosingInterest
        {
            // Once this is true, Update lets the level drain even while the cop can still see the
            // player.
            get { return TicksSeenWithoutAlert > Main.INI.Investigation_WatchSeconds; }
        }
        /// <summary>
        /// Indexed by TrafficCrime value. Flags stay set until ClearRecklessCrimes or
        /// ResetRecklessCrimes runs, so the HUD list covers every offence seen since then.
        /// </summary>
        public bool[] RecklessCrimes { get; private set; }
        #endregion

        #region Constructor
        public Alert(Cop c)
        {
            cop = c;
            // Assigning through Level here also sets Change to 0.
            Level = Peak = recklessAlert = 0;
            RecklessCrimes = new bool[Enum.GetValues(typeof(TrafficCrime)).Length];
            ResetTickCounters();
			// Starts at 999, so a new cop counts as losing interest unless
			// Investigation_WatchSeconds is 999 or more. The first alert gain resets it.
			TicksSeenWithoutAlert = 999;
        }
        #endregion

        // Methods
        #region Helpers
        public void CreateIndicator()
        {
            // The blip exists only after this is called. Until then Indicator is null and Update
            // skips stopping the flash.
            Indicator = new AlertIndicator(cop);
        }
        public void ResetForChaseStart()
        {
            // Clears bump and reckless-driving state. RecklessCrimes flags, fullyAlertTicks and
            // nearbyTicks are left as they are.
            sawBump = false;
            recklessAlert = ticksSinceSawBump = ticksSinceSawMVA = 0;
        }
        public void ResetTickCounters()
        {
            fullyAlertTicks = nearbyTicks = ticksSinceSawBump = ticksSinceSawMVA = 0;
        }
        public void ForceSetTicksSeenWithoutAlert(int num)
        {
            TicksSeenWithoutAlert = num;
        }
        public void ForceSet(int alert, bool setPeak = true)
        {
            // With setPeak true, Peak follows the new level even downward. With false it only
            // rises: Peak 70 followed by ForceSet(30, false) leaves Peak at 70.
            Level = alert;
            if (setPeak || Peak < Level) { Peak = alert; }
        }
        #endregion

        #region Update
        /// <summary>
        /// Runs one alert tick. nearbyPeds are scanned for knockdowns and bodies. The order
        /// matters: CheckIfWitnessingCrime reads recklessAlert and sawBump as left by earlier
        /// ticks, before GetUnweightedAlert updates or consumes them.
        /// </summary>
        public void Update(Ped[] nearbyPeds)
        {
            if (!Game.Exists(cop.Ped)) { return; }
            
            // Flashing is cancelled every tick that gets past the existence check.
            if (Indicator != null) { Indicator.StopFlashing(); }
            Change = 0;
            
            // An incapacitated cop can only drain.
            if (!cop.Ped.isAliveAndWell) { Drain(); return; }

            // Crime checks run only while the cop sees the player. A true result ends the tick
            // with no alert change.
            if (cop.CanSeePlayer && CheckIfWitnessingCrime()) { return; }

            // Increased if seen player or otherwise do something suspicious
            int moreAlert = (int)(GetUnweightedAlert(nearbyPeds) * Main.INI.OverallAlertMultipliers[Main.Warrant.Rating]);

            // Weighted: alertness is dependent on surrounding factors, where seeing the player isn't a necessity
            int weightedAlert = GetAlertWeight() + (int)(GetWeightedAlertWithoutWeight() * Main.INI.OverallAlertMultipliers[Main.Warrant.Rating]);
            // Only a positive weighted term is added, so negative weights can cancel the
            // situational part but never reduce the unweighted gain. Example: a cop 20 away with
            // no other weights gets weight -17; a weighted base of 10 at multiplier 1 gives -7,
            // which is dropped.
            if (weightedAlert > 0) { moreAlert += weightedAlert; }

            // FIB/NOOSE alert if not already alerted by tricks
            if (Main.Warrant.Rating < Main.INI.StarsToRecognizeFace && Main.Chase.HighAlertWantedLevel < Main.INI.StarsToRecognizeFace)
            {
                // Compared by model hash. Each multiplier scales the whole total, weighted part
                // included.
                if (cop.Ped.Model == (Model)0xC46CBC16) // FBI
                { moreAlert = (int)(moreAlert * Main.INI.OverallAlertMultiplier_FBI); }
                if (cop.Ped.Model == (Model)0xC41C88BE) // NOOSE
                { moreAlert = (int)(moreAlert * Main.INI.OverallAlertMultiplier_NOOSE); }
            }

            // Applied after the model multipliers, so the two compound.
            if (Function.Call<int>("GET_CHAR_DRAWABLE_VARIATION", Main.PlayerPed, 1) == 8) // LSD Costume
            { moreAlert = (int)(moreAlert * Main.INI.OverallAlertMultiplier_LSD); }

            if (moreAlert > 0)
            {
                // Gains are clamped: a level of FULL minus 5 plus a gain of 15 becomes FULL.
                if (Level + moreAlert <= AlertLevel.FULL) { Level += moreAlert; }
                else                                      { Level = AlertLevel.FULL; }
                if (Peak < Level) { Peak = Level; }
                TicksSeenWithoutAlert = 0;
            }
            else
            {
                // No gain this tick. While the cop watches the player and its peak is below full,
                // this counts toward losing interest.
                if (cop.CanSeePlayer && Peak < AlertLevel.FULL) { TicksSeenWithoutAlert++; }
                if (Level > 0)
                {
                    // Drains when the cop is not investigating and cannot see the player, or sees
                    // the player but is losing interest. An investigating cop that has lost sight
                    // holds its level.
                    if ((cop.Investigation == null && !cop.CanSeePlayer) || (IsLosingInterest && cop.CanSeePlayer))
                    {
                        Drain();
                    }
                }
            }
        }
        /// <summary>
        /// Lowers Level by AlertDrainPerSec per call toward a floor, never going below it. The
        /// floor is 0 if Peak never reached YELLOW, otherwise MinAlertAfterInvestigation. Example:
        /// floor 20, Level 23 and a drain of 5 give 20. At or below the floor nothing changes.
        /// </summary>
        private void Drain()
        {
            int drainToLevel = Peak < AlertLevel.YELLOW ? 0 : Main.INI.MinAlertAfterInvestigation;
            if (drainToLevel < Level)
            {
                if (Level - drainToLevel >= Main.INI.AlertDrainPerSec)
                { Level -= Main.INI.AlertDrainPerSec; }
                else { Level = drainToLevel; }
            }
        }
        /// <summary>
        /// Returns true when the cop acts on the player this tick. At FULL the cases are tried in
        /// order and the first match wins, so a call gives at most one star or spot. Below FULL it
        /// may only make the cop glance at the player, and it returns false.
        /// </summary>
        private bool CheckIfWitnessingCrime()
        {
            if (Level == AlertLevel.FULL)
            {
                // An active high-alert period resumes the earlier chase. Otherwise, face
                // recognition needs the rating to reach StarsToRecognizeFace with the cop closer
                // than 1 + rating (rating 3 means closer than 4).
                if (Main.Chase.HighAlertSecs > 0)
                { Main.Chase.ResumePrevious(); return true; }
                else if (Main.Warrant.Rating > 0 && cop.Distance < 1 + Main.Warrant.Rating
                    && Main.Warrant.Rating >= Main.INI.StarsToRecognizeFace)
                { cop.Ped.SayAmbientSpeech("SPOT_SUSPECT"); cop.SpotPlayer(SpotType.Face); return true; }
                else if (!Main.CopMgr.InterrogationInProgress && fullyAlertTicks >= 5 && cop.IsDistanceGrowing
                    && Main.PlayerState.Speed > 4.0f && cop.Investigation != null && cop.Investigation.HasWarned)
                {
                	// Reached only with no interrogation running, at least five full-alert moving
                	// ticks, a growing distance, speed above 4 and an investigation that has
                	// already warned the player.
                	Main.Chase.GiveStars(1);
         			if (Main.INI.ShowMsg_CrimeSpotted) { Main.HUD.ShowCrime("Evading Police"); }
                    return true;
                }
                else if (Main.INI.Bumping_FullAlertWanted && sawBump)
                {
        			if (Main.INI.ShowMsg_CrimeSpotted) { Main.HUD.ShowCrime("Disorderly Conduct"); }
                    Main.Chase.GiveStars(1);
                    return true;
                }
                else if (Main.PlayerPed.isSittingInVehicle() && Game.Exists(Main.PlayerVehicle)
                    && Helpers.IsRoadVehicle(Main.PlayerVehicle)
                    && recklessAlert >= Main.INI.Driving_FullAlertWanted && !Main.CopMgr.InterrogationInProgress) 
                {
                    // Needs the player in a road vehicle with the pending score at or above
                    // Driving_FullAlertWanted. The flags are shown first and then cleared before
                    // the star is given.
                    if (Main.INI.ShowMsg_CrimeSpotted)
                    {
                    	if (Main.INI.ShowLongRecklessMsg) { Main.HUD.ShowRecklessCrimes(RecklessCrimes); }
                        else { Main.HUD.ShowCrime("Reckless Driving"); }
                    }
                    ClearRecklessCrimes();
                    Main.Chase.GiveStars(1);
                    return true;
                }

                // No charge applied. A moving player adds to the evading count and is told to stop
                // on the first warning and then on every seventh investigation tick.
                if (Main.PlayerState.Speed > 4.0f)
                {
                    fullyAlertTicks++;
                    if (cop.Investigation != null && (!cop.Investigation.HasWarned || cop.InvestigationTicks % 7 == 0))
                    {
                        cop.Investigation.TellPlayerToStop();
                    }
                }
            }
            else
            {
                if (Peak > 0)
                {
                    if (Level < AlertLevel.YELLOW || cop.Ped.isSittingInVehicle())
                    {
                        // Glance chance: 3 × Peak, cut to a fifth at Level 0, plus truncated speed
                        // minus distance, compared with a 1–100 roll. Example: Peak 20, Level 10,
                        // speed 5 and distance 15 give 60 − 10 = 50.
                        int changeDir = Peak * 3;
                        if (Level == 0) { changeDir /= 5; }
                        changeDir += (int)(Main.PlayerState.Speed - cop.Distance);
                        if (Helpers.GetRandomNum(1, 100) < changeDir)
                        {
                            Function.Call("TASK_LOOK_AT_CHAR", cop.Ped, Main.PlayerPed, 3000, 0);
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Sums alert from actions the cop notices directly; Update scales the result by the rating
        /// multiplier. It also has side effects: it marks that the player was heard, may hand this
        /// cop another cop's investigation, consumes recklessAlert, updates the bump and proximity
        /// counters, and triggers speech.
        /// </summary>
        private int GetUnweightedAlert(Ped[] nearbyPeds)
        {
            int moreAlert = 0;

            // Running
            if (cop.Investigation != null && !Main.PlayerPed.isInVehicle() && Main.PlayerState.Speed > 4.5f && Main.PlayerState.Speed < 15f)
            {
                // Running counts only during an investigation, and only if the cop sees the player
                // or is within 8 in the same room. Example: speed 6 below the face rating at
                // multiplier 1 gives 6 × 0.75 = 4.5, truncated to 4.
                if (cop.CanSeePlayer || (cop.Distance < 8.0f && cop.Ped.CurrentRoom == Main.PlayerPed.CurrentRoom))
                {
                    float factor = 0.75f;
                    if (Main.Warrant.Rating >= Main.INI.StarsToRecognizeFace) { factor += Main.Warrant.Rating; }
                    moreAlert += (int)(Main.PlayerState.Speed * factor * Main.INI.RunningAlertMultiplier);
                    cop.Investigation.SetHeardPlayer();
                }
            }
			
			// Other cop running/alert
			if (Main.INI.SeeCopRunAlert > 0.0f)
			{
				foreach (Cop c in Main.CopMgr.Cops)
				{
					if (c.Investigation != null)
					{
						// This cop isn't investigating, or is but less alert than the other cop
						if (cop.Investigation == null || c.Alert.Level > Level)
						{
		                	// Only a cop on foot, moving faster than 3, within 15 and in this
		                	// cop's forward view spreads its alert.
		                	if (Game.Exists(c.Ped) && !c.Ped.isSittingInVehicle()
		                    	&& 3.0f < Helpers.GetHorizontalSpeed(c.Ped)
                        		&& 15.0f > cop.Ped.Position.DistanceTo(c.Ped.Position)
								&& Helpers.CanCharSeeCharInFront(cop.Ped, c.Ped))
		                    {
								// The gain is the level gap × SeeCopRunAlert, capped at the gap
								// itself. Levels 60 and 20 at 0.5 give 20; at 2.0 the gain is
								// capped at 40.
								int amount = c.Alert.Level - Level;
								int copRunAlert = (int)(amount * Main.INI.SeeCopRunAlert);
								if (amount >= copRunAlert) { moreAlert += copRunAlert; }
								else { moreAlert += amount; }
								
								// Uses this tick's running total, so earlier sources count toward
								// YELLOW. The inherited watch count keeps the larger of the two
								// values.
								if (cop.Investigation == null && Level + moreAlert >= AlertLevel.YELLOW)
								{
									cop.InheritInvestigation(c.Investigation);
									if (TicksSeenWithoutAlert < c.Alert.TicksSeenWithoutAlert) { TicksSeenWithoutAlert = c.Alert.TicksSeenWithoutAlert; }
								}
                    		}
						}
					}
				}
			}
			
            // Reckless driving
            if (Main.PlayerPed.isSittingInVehicle() && Game.Exists(Main.PlayerVehicle))
            {
                // Consumes the score from CalculateRecklessDrivingAlert: it is added once, then
                // zeroed. Ticks with no score advance the MVA speech counter.
                if (Main.INI.RecklessDrivingAlertsCops && Helpers.IsRoadVehicle(Main.PlayerVehicle))
                {
                    // Crash alert if driving normally
                    if (recklessAlert == 0) { ticksSinceSawMVA++; }
                    else { moreAlert += recklessAlert; }
                    recklessAlert = 0;
                }
            }
            else
            {
                // Knocking people down
                sawBump = false;
                // A knockdown counts only while TimeSinceBumped is below 750. Each ragdolled but
                // living nearby ped adds alert, so several victims stack.
                if (Main.PlayerState.TimeSinceBumped < 750)
                {
                    foreach (Ped ped in nearbyPeds)
                    {
                        if (Game.Exists(ped) && ped.isRagdoll && ped.isAliveAndWell)
                        {
                            // Counts as seen when the victim is the cop itself, or when the cop
                            // sees both the player and the victim.
                            if (ped == cop.Ped || (cop.CanSeePlayer && Helpers.CanCharSeeChar(cop.Ped, ped)))
                            {
                                // Definitely witnessed
                                sawBump = true;
                                if (ped.PedType == PedType.Cop) { moreAlert += Main.INI.BumpingCopAlert; }
                                else                            { moreAlert += Main.INI.BumpingCivilianAlert; }
                            }
                            else if (cop.Distance < 5.0f) // Possibly witnessed (close enough to hear)
                            {
                                // Heard only, within 5: a civilian gives half the bump alert,
                                // using integer division.
                                sawBump = true;
                                if (ped.PedType == PedType.Cop) { moreAlert += Main.INI.BumpingCopAlert; }
                                else                            { moreAlert += Main.INI.BumpingCivilianAlert / 2; }
                            }
                        }
                    }
                    if (sawBump)
                    {
                        // Comment on the bump, but not every time
                        if (ticksSinceSawBump > 5 && cop.Distance < 25.0f) { cop.Ped.SayAmbientSpeech("BUMP"); }
                        // Reset here and then incremented below, so after a bump tick the counter
                        // reads 1. BUMP speech needs more than five quieter ticks first.
                        ticksSinceSawBump = 0;
                    }
                    ticksSinceSawBump++;
                }
                else { ticksSinceSawBump++; }

                // Following too closely
                if (cop.Distance < 2.5f)
                {
                    // Closer than 1.25 counts double. Once the count passes 9 the cop gains 2 per
                    // tick if the player is recognizable, or otherwise after the count passes 30.
                    if (cop.Distance < 1.25f) { nearbyTicks += 2; }
                    else                      { nearbyTicks++; }
                    if (nearbyTicks > 9)
                    {
                        if (Main.Warrant.Rating >= Main.INI.StarsToRecognizeFace || nearbyTicks > 30)
                        {
                            moreAlert += 2;
                            // FOLLOWED is said only while the cop cannot see the player and the
                            // count is a multiple of 10.
                            if (!cop.CanSeePlayer && nearbyTicks % 10 == 0) { cop.Ped.SayAmbientSpeech("FOLLOWED"); }
                        }
                    }
                }
            }

            // If seen player
            if (cop.CanSeePlayer)
            {
                if (Main.Chase.HighAlertSecs > 0)
                {
                    // In a car during high alert, the bonus needs a wanted vehicle or a distance
                    // under 20.
                    if (!Main.PlayerPed.isSittingInVehicle() || Main.PlayerState.WantedVehicle || cop.Distance < 20.0f)
                    { moreAlert += Main.Chase.HighAlertWantedLevel; }
                }

                // Wait too long before arresting
                if (cop.Investigation != null && cop.InvestigationTicks > Main.INI.Investigation_PatienceSeconds
                    && Status != AlertStatus.Draining) { moreAlert++; }
                
                // If climbing over something
                if (Function.Call<bool>("IS_PED_CLIMBING", Main.PlayerPed))
                { moreAlert += Main.INI.ClimbingAlert; }
                else if (Main.PlayerState.TimeSinceJumped < Main.INTERVAL)
                { moreAlert += Main.INI.JumpingAlert; }
                
                // Being in a car
                if (Main.PlayerPed.isSittingInVehicle() && Game.Exists(Main.PlayerVehicle))
                {
                    // Driving a wanted car
                    if (Main.PlayerState.WantedVehicle)
                    {
                        int vehLevel = Main.Warrant.GetVehicleWantedLevel(Main.PlayerVehicle);
                        // The vehicle's own wanted level is added, but only from
                        // StarsToRecognizeVehicle upward.
                        if (vehLevel >= Main.INI.StarsToRecognizeVehicle) { moreAlert += vehLevel; }
                    }

                    // Driving fast or showing off (if under investigation)
                    if (cop.Investigation != null && Level >= AlertLevel.RED && cop.IsDistanceGrowing)
                    {
                    	// Applies only when investigating at RED or higher while the player pulls
                    	// away: speed above 8, or above 3 if the cop is on foot, adds the
                    	// truncated speed.
                    	if (Main.PlayerVehicle.Speed > 8.0f || (Main.PlayerVehicle.Speed > 3.0f && !cop.Ped.isInVehicle()))
                        { moreAlert += (int)Main.PlayerVehicle.Speed; }
                    }
                }
                
                // Seeing dead bodies
                foreach (Ped ped in nearbyPeds)
                {
                    // Each other ped in front of the cop that is not alive and well adds 10 ×
                    // rating, at least 10. Rating 3 and two bodies add 60.
                    if (ped != Main.PlayerPed && Game.Exists(ped) && !ped.isAliveAndWell
                        && Helpers.CanCharSeeCharInFront(cop.Ped, ped))
                    { moreAlert += 10 * (Main.Warrant.Rating >= 1 ? Main.Warrant.Rating : 1); }
                }
            }
            return moreAlert;
        }
        /// <summary>
        /// Sums situational alert. Update scales it by the rating multiplier and adds
        /// GetAlertWeight, and the total counts only when positive. Running counts here only
        /// without an investigation, the case GetUnweightedAlert leaves out. Notoriety adds rating
        /// × (rating − 1), so rating 3 adds 6.
        /// </summary>
        private int GetWeightedAlertWithoutWeight()
        {
            int moreAlert = 0;

            // Running
            if (cop.CanSeePlayer || (cop.Distance < 8.0f && cop.Ped.CurrentRoom == Main.PlayerPed.CurrentRoom))
            {
                if (!Main.PlayerPed.isInVehicle() && cop.Investigation == null
                    && Main.PlayerState.Speed > 4.5f && Main.PlayerState.Speed < 15.0f)
                {
                    float factor = 1.0f;
                    // The factor is 1, or half the rating once the player is recognizable (rating
                    // 4 gives 2), plus HighAlertWantedLevel − 1 during high alert.
                    if (Main.Warrant.Rating >= Main.INI.StarsToRecognizeFace) { factor = 0.5f * Main.Warrant.Rating; }
                    if (Main.Chase.HighAlertSecs > 0) { factor += Main.Chase.HighAlertWantedLevel - 1; }
                    moreAlert += (int)(Main.PlayerState.Speed * factor * Main.INI.RunningAlertMultiplier);
                }
            }
            
            if (cop.CanSeePlayer)
            {
                // Remaining suspicion from an earlier peak
                if (Peak > Level)
                {
                    // Lingering suspicion: a full peak adds 25, otherwise a tenth of the peak, so
                    // Peak 45 adds 4.
                    if (Peak >= AlertLevel.FULL) { moreAlert += 25; }
                    else             { moreAlert += Peak / 10; }
                }

                // More alert for certain weapons
                if (Main.INI.EquippedWeaponAlertsCops) { moreAlert += GetEquippedWeaponAlert(); }
                if (Main.INI.InventoryWeaponsAlertCops) { moreAlert += GetInventoryWeaponAlert(); }

                if (cop.IsVisibleToPlayer)
                {
                    // Close in stealth-mode
                    if (cop.Distance < 1.0f && Main.PlayerState.Speed < 0.05f && cop.Investigation == null)
                    { moreAlert += Main.INI.FaceToFaceAlert; }

                    // Recognizing face
                    if (Main.Warrant.Rating >= Main.INI.StarsToRecognizeFace)
                    { moreAlert += Main.INI.NotoriousFaceAlert; }
                }

                // Notorious factor
                if (Main.Warrant.Rating >= Main.INI.StarsToRecognizeFace)
                { moreAlert += Main.Warrant.Rating * (Main.Warrant.Rating - 1); }

                // Giving chase
                if (Main.Chase.HighAlertSecs > 0) { moreAlert += Main.Chase.HighAlertWantedLevel; }

                // If identified the player
                if (cop.HasIdentified) { moreAlert += Main.INI.IdentifiedAlert; }

                // Driving an emergency vehicle
                if (Main.PlayerPed.isSittingInVehicle() && Game.Exists(Main.PlayerVehicle)
                    && Helpers.IsEmergencyVehicle(Main.PlayerVehicle))
                { moreAlert += Main.INI.Driving_EmergencyVehicle; }
            }
            return moreAlert;
        }
        /// <summary>
        /// Returns 0 unless the cop sees the player. Otherwise it sums INI weights and is not
        /// scaled by the multiplier. Distance subtracts its truncated value minus 3: distance 1
        /// adds 2 and distance 20 subtracts 17.
        /// </summary>
        private int GetAlertWeight()
        {
            int weight = 0;
            if (cop.CanSeePlayer)
            {
                // Point-of-view factors
                if (Main.World.IsNight) { weight += Main.INI.Weight_Night; }
                if (Main.World.IsRaining) { weight += Main.INI.Weight_Rain; }
                if (!cop.IsVisibleToPlayer && cop.Distance > 10.0f)
                { weight += Main.INI.Weight_FarFacingAway; }
                // Below the face-recognition rating, a player slower than 3 and farther than 10
                // gets the slow-far weight instead of the plain one.
                if (Main.Warrant.Rating < Main.INI.StarsToRecognizeFace)
                {
                    if (cop.Distance > 10.0f && Main.PlayerState.Speed < 3.0f)
                    { weight += Main.INI.Weight_LowNotorietySlowFar; }
                    else { weight += Main.INI.Weight_LowNotoriety; }
                }

                // Distance
                weight -= (int)cop.Distance - 3;
                
                // Player movement
                if (Main.PlayerPed.isSittingInVehicle() && Game.Exists(Main.PlayerVehicle))
                {
                    // Split at speed 8 into stopped and moving, with bikes weighted separately.
                    if (Main.PlayerVehicle.Speed < 8.0f)
                    {
                        if (Function.Call<bool>("IS_CHAR_ON_ANY_BIKE", Main.PlayerPed))
                        { weight +=  Main.INI.Weight_Bike; }
                        else { weight +=  Main.INI.Weight_Vehicle; }
                    }
                    else
                    {
                        if (Function.Call<bool>("IS_CHAR_ON_ANY_BIKE", Main.PlayerPed))
                        { weight += Main.INI.Weight_BikeMoving; }
                        else { weight += Main.INI.Weight_VehicleMoving;}
                    }
                }
                else
                {
                    if (Function.Call<bool>("IS_PED_IN_COVER", Main.PlayerPed))
                    { weight += Main.INI.Weight_InCover; }
                    // Crowd weight applies only from Weight_CrowdMinSize people up, and then every
                    // person counts.
                    if (Main.PlayerState.CrowdSize >= Main.INI.Weight_CrowdMinSize)
                    { weight += Main.PlayerState.CrowdSize * Main.INI.Weight_CrowdPerPerson; }
                }
            }
            return weight;
        }
        /// <summary>
        /// Gives nothing when unarmed, holding a misc object or in a vehicle. Thrown weapons, the
        /// knife and other melee have their own values, and guns are tiered by GetWeaponVolume.
        /// </summary>
        private int GetEquippedWeaponAlert()
        {
            Weapon equippedWeapon = Main.PlayerPed.Weapons.Current;
            if (equippedWeapon == Weapon.Unarmed || equippedWeapon == Weapon.Misc_Object || Main.PlayerPed.isInVehicle())
            { return 0; }
            if (equippedWeapon == Main.PlayerPed.Weapons.AnyThrown) { return Main.INI.ExplosiveAlert; }
            if (equippedWeapon == Weapon.Melee_Knife) { return Main.INI.KnifeAlert; }
            if (equippedWeapon == Main.PlayerPed.Weapons.AnyMelee) { return Main.INI.OtherMeleeAlert; }

            float volume = Helpers.GetWeaponVolume(equippedWeapon);
            if (volume == 0.0f) { return 0; }
            // Tiers: below 0.02 is small, below 0.04 medium, otherwise large, so 0.03 is medium.
            // Zero volume gives nothing.
            if (volume < 0.02f) { return Main.INI.SmallGunAlert; }
            else if (volume < 0.04f) { return Main.INI.MediumGunAlert; }
            else { return Main.INI.LargeGunAlert; }
        }
        /// <summary>
        /// Uses the same tiers, applied to the one weapon with the largest volume in slots 1
        /// through 8. On a tie the lower slot wins.
        /// </summary>
        private int GetInventoryWeaponAlert()
        {
            float volume = float.MinValue;
            // −1 means no slot held a weapon.
            Weapon mostLethalWeapon = (Weapon)(-1);
            for (int i = 1; i <= 8; i++)
            {
                WeaponSlot slot = (WeaponSlot)i;
                if (Main.PlayerPed.Weapons.inSlot(slot).isPresent)
                {
                    float v = Helpers.GetWeaponVolume(Main.PlayerPed.Weapons.inSlot(slot));
                    if (volume < v) { volume = v; mostLethalWeapon = Main.PlayerPed.Weapons.inSlot(slot); }
                }
            }
            if ((int)mostLethalWeapon == -1) { return 0; }
            if (mostLethalWeapon == Main.PlayerPed.Weapons.AnyThrown) { return Main.INI.InventoryExplosiveAlert; }
            if (mostLethalWeapon == Weapon.Melee_Knife) { return Main.INI.InventoryKnifeAlert; }
            if (mostLethalWeapon == Main.PlayerPed.Weapons.AnyMelee) { return Main.INI.InventoryOtherMeleeAlert; }
            if (volume == 0.0f) { return 0; }
            if (volume < 0.02f) { return Main.INI.InventorySmallGunAlert; }
            else if (volume < 0.04f) { return Main.INI.InventoryMediumGunAlert; }
            else { return Main.INI.InventoryLargeGunAlert; }
        }
        
        // Reckless driving
        public void CalculateRecklessDrivingAlert()
        {
            // Reads Main.PlayerVehicle without checking that it exists. Sets RecklessCrimes flags
            // and raises the pending score when this call's score is higher.
            float vehicleSpeed = Main.PlayerVehicle.Speed;
            // Out of sight, a cop still notices within 15 if the car is doing at least 10, or
            // within 10 at any speed.
            bool nearby = cop.Distance < 15.0f && (vehicleSpeed >= 10.0f || cop.Distance < 10.0f);
            if (!cop.CanSeePlayer && !nearby) { return; }
            
            int newRecklessAlert = 0;
            int fastInterval = Main.FAST_INTERVAL;
            // Each value is the time since that offence. An offence counts when the value lies
            // from 0 to FAST_INTERVAL; negative values are ignored.
            int msRanLight = Function.Call<int>("GET_TIME_SINCE_PLAYER_RAN_LIGHT", Helpers.GetPlayerID());
            int msWrongWay = Function.Call<int>("GET_TIME_SINCE_PLAYER_DROVE_AGAINST_TRAFFIC", Helpers.GetPlayerID());
            int msPavement = Function.Call<int>("GET_TIME_SINCE_PLAYER_DROVE_ON_PAVEMENT", Helpers.GetPlayerID());
            int msHitPed = Function.Call<int>("GET_TIME_SINCE_PLAYER_HIT_PED", Helpers.GetPlayerID());
            int msHitCar = Function.Call<int>("GET_TIME_SINCE_PLAYER_HIT_CAR", Helpers.GetPlayerID());
            int msHitBldg = Function.Call<int>("GET_TIME_SINCE_PLAYER_HIT_BUILDING", Helpers.GetPlayerID());
            int msHitObj = Function.Call<int>("GET_TIME_SINCE_PLAYER_HIT_OBJECT", Helpers.GetPlayerID());
            
            // Potential crimes
            if (cop.CanSeePlayer || nearby)
            {
                // A hit counts only while moving at 1 or more, and only if a ragdolled ped is
                // within 8 of the car.
                if (Main.INI.Driving_HitPerson > 0 && msHitPed <= fastInterval && msHitPed >= 0 && vehicleSpeed >= 1.0f)
                {
                    Ped[] nearPeds = Helpers.GetPeds(Main.PlayerVehicle.Position, 8.0f);
                    if (nearPeds.Any(p => Game.Exists(p) && p.isRagdoll)) // Find a victim
                    {
                        newRecklessAlert += Main.INI.Driving_HitPerson; RecklessCrimes[(int)TrafficCrime.HitPed] = true;
                    }
                }

                // With the siren on, hitting a person is the only offence counted.
                if (!Main.PlayerVehicle.SirenActive)
                {
                    if (Main.INI.Driving_RanLight > 0 && msRanLight <= fastInterval && msRanLight >= 0)
                    {
                        newRecklessAlert += Main.INI.Driving_RanLight; RecklessCrimes[(int)TrafficCrime.RanLight] = true;
                    }
                    if (Main.INI.Driving_WrongWay > 0 && msWrongWay <= fastInterval && msWrongWay >= 0)
                    {
                        newRecklessAlert += Main.INI.Driving_WrongWay; RecklessCrimes[(int)TrafficCrime.WrongWay] = true;
                    }
                    if (cop.CanSeePlayer && vehicleSpeed >= 0.1f
                        && Main.INI.Driving_HeavyCarDamage > 0 && Level < AlertLevel.RED)
                    {
                        // Heavy damage counts only while seen, moving and below RED, when either
                        // health value is under 400.
                        if (Main.PlayerVehicle.Health < 400 || Main.PlayerVehicle.EngineHealth < 400.0f)
                        { newRecklessAlert += Main.INI.Driving_HeavyCarDamage; RecklessCrimes[(int)TrafficCrime.CarDamage] = true; }
                    }
                    if (vehicleSpeed >= 1.0f)
                    {
                        if (Main.INI.Driving_SpeedingOffRoad > 0 && msPavement <= fastInterval && msPavement >= 0
                            && vehicleSpeed > Main.INI.Driving_SpeedLimitOffRoad)
                        { newRecklessAlert += Main.INI.Driving_SpeedingOffRoad; RecklessCrimes[(int)TrafficCrime.OffRoad] = true; }
                        if (Main.INI.Driving_HitWall > 0 && msHitBldg <= fastInterval && msHitBldg >= 0)
                        { newRecklessAlert += Main.INI.Driving_HitWall; RecklessCrimes[(int)TrafficCrime.HitWall] = true; }
                        if (Main.INI.Driving_HitObject > 0 && msHitObj <= fastInterval && msHitObj >= 0)
                        { newRecklessAlert += Main.INI.Driving_HitObject; RecklessCrimes[(int)TrafficCrime.HitObject] = true; }
                    }
                    if (Main.INI.Driving_HitCar > 0 && msHitCar <= fastInterval && msHitCar >= 0 && vehicleSpeed >= 3.0f)
                    {
                        newRecklessAlert += Main.INI.Driving_HitCar; RecklessCrimes[(int)TrafficCrime.HitCar] = true;
                        // REPORT_MVA is said only after more than 25 ticks without a crash;
                        // GetUnweightedAlert advances that count.
                        if (ticksSinceSawMVA > 25) { cop.Ped.SayAmbientSpeech("REPORT_MVA"); }
                        ticksSinceSawMVA = 0;
                    }
                    // Always do speeding last
                    if (Main.INI.Driving_Speeding > 0 && vehicleSpeed > Main.INI.Driving_SpeedLimit)
                    { newRecklessAlert += Main.INI.Driving_Speeding; RecklessCrimes[(int)TrafficCrime.Speeding] = true; }
                }
            }
            // Faster driving is more alarming
            if (newRecklessAlert > 0) { newRecklessAlert += (int)vehicleSpeed; }
            // Any offence also adds the truncated speed, and the stored score keeps the maximum.
            // Running a light (10) plus speeding (5) at speed 20 gives 35, which leaves an
            // existing 40 unchanged.
            if (newRecklessAlert > recklessAlert) { recklessAlert = newRecklessAlert; }
        }
        private void ClearRecklessCrimes()
        {
            for (int i = 0; i < RecklessCrimes.Length; i++) { RecklessCrimes[i] = false; }
        }
        /// <summary>
        /// Builds a comma-separated list in a fixed order from an array indexed by TrafficCrime,
        /// such as "Hit Vehicle, Speeding". With no flags set it returns an empty string.
        /// </summary>
        public static string GetRecklessCrimeNames(bool[] seenRecklessCrimes)
        {
            string crimeNames = string.Empty;
            if (seenRecklessCrimes[(int)TrafficCrime.HitPed]) { AddToList(ref crimeNames, "Hit Pedestrian"); }
            if (seenRecklessCrimes[(int)TrafficCrime.HitCar]) { AddToList(ref crimeNames, "Hit Vehicle"); }
            if (seenRecklessCrimes[(int)TrafficCrime.HitObject]) { AddToList(ref crimeNames, "Hit Object"); }
            if (seenRecklessCrimes[(int)TrafficCrime.HitWall]) { AddToList(ref crimeNames, "Hit Wall or Pavement"); }
            if (seenRecklessCrimes[(int)TrafficCrime.WrongWay]) { AddToList(ref crimeNames, "Wrong Way"); }
            if (seenRecklessCrimes[(int)TrafficCrime.RanLight]) { AddToList(ref crimeNames, "Ran Light"); }
            if (seenRecklessCrimes[(int)TrafficCrime.Speeding]) { AddToList(ref crimeNames, "Speeding"); }
            if (seenRecklessCrimes[(int)TrafficCrime.OffRoad]) { AddToList(ref crimeNames, "Off Road"); }
            if (seenRecklessCrimes[(int)TrafficCrime.CarDamage]) { AddToList(ref crimeNames, "Unsafe Vehicle"); }
            return crimeNames;
        }
        private static void AddToList(ref string list, string newItem)
        {
            // The separator goes only between items.
            if (!string.IsNullOrEmpty(list)) { list += ", "; }
            list += newItem;
        }
        public void ResetRecklessCrimes()
        {
            // Unlike ClearRecklessCrimes, this also drops the pending score.
            recklessAlert = 0;
            ClearRecklessCrimes();
        }
        #endregion
    }
}
