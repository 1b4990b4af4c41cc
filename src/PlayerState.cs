using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Native;

namespace ArrestWarrant
{
    /// <summary>
    /// Holds the player's current state. Update refreshes vehicles, speed and crowd, and
    /// UpdateFastEvents advances the bump and jump timers.
    /// </summary>
    public class PlayerState
    {
        // Mutable data
        private bool bJumping;                      // is player in air from a jump?

        // Automatically updated properties
        public List<Vehicle> Vehicles { get; private set; }
        public bool WantedVehicle { get; private set; } // true if player is in a warrant vehicle
        public int TimeSinceBumped { get; private set; } // in millisecs
        public int TimeSinceJumped { get; private set; } // in millisecs
        public float Speed { get; private set; }        // meters per second
        public int CrowdSize { get; private set; }      // # of non-cop nearby
        public int TimesDied { get; private set; }
        public int TimesArrested { get; private set; }

        // Externally set properties
        public PlayerActivity Activity { get; set; }


        /**
         * Methods
         */
        public PlayerState()
        {
            this.Vehicles = new List<Vehicle>();
            this.WantedVehicle = this.bJumping = false;
            this.Speed = 0;
            // Starting above one interval makes the first checks read as no recent bump or jump.
            this.TimeSinceBumped = this.TimeSinceJumped = Main.INTERVAL + 50;
            this.TimesDied = this.TimesArrested = 0;
            this.Activity = PlayerActivity.None;
        }


        public void Update()
        {
            this.PruneDeletedOwnedVehicles();
            // Cleared each update, so it is true only while sitting in a vehicle listed in the
            // warrant.
            this.WantedVehicle = false;

            if (Main.PlayerPed.isSittingInVehicle() && Game.Exists(Main.PlayerVehicle))
            {
                // vehicle stuff
                // vehicles removed from list when deleted in pruning step
                if (!this.Vehicles.Contains(Main.PlayerVehicle))
                {
                    // The Contains check keeps each vehicle listed once. Entries leave only
                    // through the pruning step.
                    this.Vehicles.Add(Main.PlayerVehicle);
                }

                // Wanted vehicle
                if (Main.Warrant.Vehicles.ContainsKey(Main.PlayerVehicle))
                {
                    this.WantedVehicle = true;

                    if (Main.INI.VehicleStars_ShowWhileDriving)
                    {
                        Main.HUD.ShowVehicleStars();
                    }
                }

                // Respraying?
                if (Function.Call<bool>("HAS_CAR_BEEN_RESPRAYED",
                    Main.PlayerVehicle))
                {
                    // Activity is set to Respraying here but never cleared by this class.
                    this.Activity = PlayerActivity.Respraying;
                }
            }

            // calculate speed
            if (Main.PlayerPed.isSittingInVehicle() && Game.Exists(Main.PlayerVehicle))
            {
                this.Speed = Main.PlayerVehicle.Speed;
            }
            else
            {
                this.Speed = Helpers.GetHorizontalSpeed(Main.PlayerPed);
            }


            // crowd size (but don't include any cops lol)
            try
            {
                // If a ped vanishes mid-loop, the exception leaves the partial count in place.
                this.CrowdSize = 0;
                foreach (Ped ped in World.GetPeds(Main.PlayerPed.Position, Main.INI.Weight_CrowdRange))
                {
                    if (Game.Exists(ped) && ped != Main.PlayerPed
                        && !ped.isSittingInVehicle()
                        && ped.PedType != PedType.Cop)
                    {
                        this.CrowdSize += 1;
                    }
                }
            } catch (NonExistingObjectException)
            {
                // do nothing
            }
        }

        public void UpdateFastEvents(int timeSinceLastUpdate)
        {
            // Both timers advance before the early return, so they keep counting while ragdolled
            // or in a vehicle.
            this.TimeSinceBumped += timeSinceLastUpdate;
            this.TimeSinceJumped += timeSinceLastUpdate;

            if (Main.PlayerPed.isRagdoll
                || Game.Exists(Main.PlayerPed.CurrentVehicle))
            {
                return; // skip entire section
            }

            // HIT PEDS - this happens all the damn time
            // largely cuz of the melee crew
            if (Main.INI.BumpingPeopleAlertsCops && Main.PlayerState.Speed > 0.05F)
            {
                // unlike with hitting cops, we are flexible with the radius
                // since we can't be sure what direction the player is off the ped
                // also, tighter because people fall easily off outward bumps
                float radius = 0.3F + Main.PlayerState.Speed / 7.5F;
                // The radius grows with speed. At 1.5 m/s it is 0.5 m, and at 7.5 m/s it is 1.3 m.
                Ped[] peds = Helpers.GetPeds(Main.PlayerPed.Position, radius);

                foreach (Ped ped in peds)
                {
                    // not gonna bother checking for TRUE collision
                    // also ignore player (duh!), dead / dying peds, and cops
                    if (Game.Exists(ped) && ped != Main.PlayerPed
                        && ped.isRagdoll && ped.isAliveAndWell
                        && ped.PedType != PedType.Cop)
                    {
                        // Any ragdolled, living non-cop in range counts as a bump, whoever knocked
                        // it down.
                        this.TimeSinceBumped = 0;
                    }
                }
            }

            // JUMPING
            // if player is jumping aka inAir
            //
            //  if not mid jump (so when we land, it still gets set)
            //      TRUE jump (ground button or midair button while jump state active)
            //      set TimeSinceJumped to 0
            //  else if we are mid jump
            //      measure height in air before plummet (getting engulfed a meter is normal)
            //      if over the threshold, not landing. it's still a jump!
            if (Main.PlayerPed.isInAir)
            {
                // The first airborne tick marks the jump. Later ticks refresh the timer only above
                // 1.5 m, so the timer runs from the drop below that height.
                if (!this.bJumping)   // not set yet
                {
                    bJumping = true;
                    this.TimeSinceJumped = 0;
                }
                // we're above the threshold still, so not about to land
                else if (Main.PlayerPed.HeightAboveGround > 1.5F)
                {
                    this.TimeSinceJumped = 0;
                }
            }
            // reset
            else
            {
                // Clearing this lets the next airborne tick count as a new jump.
                bJumping = false;
            }
        }

        // +Prune deleted Vehicle objects from List
        //
        // NOTE This happens when player stores or destroys them
        private void PruneDeletedOwnedVehicles()
        {
            // Walk backwards so RemoveAt does not shift an unvisited entry into the index just
            // checked.
            for (int i = this.Vehicles.Count - 1; i >= 0; i--)
            {
                if (!Game.Exists(this.Vehicles[i]))
                {
                    this.Vehicles.RemoveAt(i);
                }
            }
        }


        public void UpdateArrests()
        {
            // This reads the game's cumulative statistic rather than counting arrests itself.
            this.TimesArrested = GetTimesArrested();
        }

        public void UpdateDeaths()
        {
            this.TimesDied = GetTimesDied();
        }

        public static int GetTimesDied()
        {
            return Game.GetIntegerStatistic(IntegerStatistic.TimesDied);
        }

        public static int GetTimesArrested()
        {
            return Game.GetIntegerStatistic(IntegerStatistic.TimesBeenArrested);
        }
    }
}
