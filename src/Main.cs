/*
 * Entry script that builds the shared managers as static fields, which the other classes read
 * through Main. A 1000 ms tick detects game saves and then updates the world, player state, cops,
 * chase, warrant, bribe and HUD in a fixed order. A separate 100 ms timer starts a chase while the
 * player is wanted. Otherwise it feeds elapsed time to the player's fast events and checks each
 * cop for reckless driving and tailing. Key handlers show stars, toggle the mod, drive bribes and
 * handle surrender.
 */
using GTA;
using GTA.Native;
using System;

namespace ArrestWarrant
{
    public class Main : Script
    {
        public static int INTERVAL = 1000;
        /// <summary>
        /// Computed once during static initialization as 1000 / 10 = 100, so changing INTERVAL
        /// later does not change it.
        /// </summary>
        public static int FAST_INTERVAL = INTERVAL / 10;
        /// <summary>
        /// The reloadini command replaces this object, and any code that reads Main.INI afterwards
        /// sees the new settings.
        /// </summary>
        public static Settings INI = new Settings();

        public static Warrant       Warrant;
        public static CopManager    CopMgr;
        public static ChaseManager  Chase;
        public static Bribe         BribeMtg;
        public static HUD           HUD;
        public static Ped           PlayerPed;
        public static Vehicle       PlayerVehicle;
        public static PlayerState   PlayerState;
        public static WorldState    World;

        /// <summary>
        /// Its value is compared each tick, and an increase is treated as a save.
        /// </summary>
        private const IntegerStatistic TimesSavedStatistic = (IntegerStatistic)420;

        /// <summary>
        /// While false, the tick only retries missing cops and the fast timer is stopped.
        /// </summary>
        private bool isEnabled;
        private int timesSaved; // Statistic for when player is saved
        private readonly Timer fastEventTimer;
        /// <summary>
        /// The timer's ElapsedTime at the last fast tick that ran the player branch. It is not
        /// updated while the player is wanted, so the next delta also covers that period;
        /// DisableMod sets it back to 0.
        /// </summary>
        private int lastFastTimerTime;

        /// <summary>
        /// The managers must exist before HUD.DrawStars is hooked and textures are assigned,
        /// because both use the HUD instance.
        /// </summary>
        public Main()
        {
            isEnabled = true;
            Interval = INTERVAL;
            Tick += Main_Tick;
            KeyDown += Main_KeyDown;
            KeyUp += Main_KeyUp;
            
            fastEventTimer = new Timer();
            fastEventTimer.Tick += fastEventTimer_Tick;
            fastEventTimer.Interval = FAST_INTERVAL;
            fastEventTimer.Start();

            timesSaved = Game.GetIntegerStatistic(TimesSavedStatistic); // Statistic for when player is saved

            // Initializations
            PlayerPed = Player.Character;
            PlayerPed.FreezePosition = false;

            Warrant = new Warrant();
            CopMgr = new CopManager();
            Chase = new ChaseManager();
            BribeMtg = new Bribe();
            HUD = new HUD();
            PlayerState = new PlayerState();
            World = new WorldState();

            // Initialize background stuff like crime star resource and stuff
            PerFrameDrawing += HUD.DrawStars;
            HUD.StarIcon           = Resources.GetTexture("StarIcon.png");
            HUD.IdentifiedEyeIcon = Resources.GetTexture("EyeIcon.png");
            HUD.ShowWarrantStars(false);
            HUD.ShowVehicleStars(false);

            // Bind Console Commands
            BindConsoleCommand("reloadini", delegate { INI = new Settings(); });
            BindConsoleCommand("togglestats", HUD.ToggleNearestCopStats);
        }

        /// <summary>
        /// Re-reads the player character and re-hooks drawing removed by DisableMod. The managers
        /// are not recreated, so only what DisableMod cleared is lost.
        /// </summary>
        private void EnableMod()
        {
            isEnabled = true;
            PlayerPed = Player.Character;
            fastEventTimer.Start();
            PerFrameDrawing += HUD.DrawStars;

            HUD.ShowMsgAndWait("Arrest Warrant enabled");
        }

        /// <summary>
        /// Stops the fast timer before aborting interrogation, chase, cops and bribe, so that no
        /// fast tick acts on them partway through.
        /// </summary>
        private void DisableMod()
        {
            isEnabled = false;
            fastEventTimer.Stop();
            lastFastTimerTime = 0;
            CopMgr.AbortInterrogation();
            Chase.Abort();
            CopMgr.Clear();
            BribeMtg.Abort();
            PerFrameDrawing -= HUD.DrawStars;

            HUD.ShowMsgAndWait("Arrest Warrant disabled");
        }

        private void Main_Tick(object sender, EventArgs e)
        {
            if (!isEnabled)
            {
                CopMgr.TryToResetMissingCops();
                return;
            }

            // Saving stores the warrant and cancels any high alert; this runs even while the
            // player is dead.
            if (timesSaved < Game.GetIntegerStatistic(TimesSavedStatistic))
            {
                timesSaved = Game.GetIntegerStatistic(TimesSavedStatistic);
                Warrant.Save();
                Chase.CancelHighAlert();
            }

            if (PlayerPed.isDead)
            {
                return;
            }

            // Refreshed before every update below so that they all see the same vehicle; other
            // code checks it with Exists before use.
            PlayerVehicle = PlayerPed.CurrentVehicle;
            World.Update();
            PlayerState.Update();
            CopMgr.Update();
            Chase.Update();
            Warrant.PruneWantedVehicles();
            Warrant.UpdateStolenVehicles();
            BribeMtg.Update();
            HUD.Update();
        }

        private void fastEventTimer_Tick(object sender, EventArgs e)
        {
            if (Player.WantedLevel > 0)
            {
                if (!Chase.InProgress)
                {
                    Chase.Start();
                }
            }
            else if (Player.CanControlCharacter && PlayerPed.Health > 0)
            {
                // Passes the milliseconds since the last non-wanted fast tick, for example 100 on
                // a steady timer.
                PlayerState.UpdateFastEvents(fastEventTimer.ElapsedTime - lastFastTimerTime);
                
                foreach (Cop cop in CopMgr.Cops)
                {
                    if (Exists(cop.Ped)) 
                    {
                        // This is called here because it should not be called in methods which are ran during player events as those methods themselves run on the event (a bad thing).
                        if (Exists(PlayerVehicle))
                        {
                            cop.Alert.CalculateRecklessDrivingAlert();
                        }

                        // Tailing needs an alert of at least yellow, an investigation and sight of
                        // the player, and applies only when the player is on foot or their vehicle
                        // moves faster than 0.5.
                        if (cop.Alert.Level >= AlertLevel.YELLOW && cop.Investigation != null && cop.CanSeePlayer)
                        {
                            if (!Exists(PlayerVehicle) || PlayerVehicle.Speed > 0.5f) 
                            {
                                if (cop.Status != CopActivity.Interrogating && cop.Status != CopActivity.WatchingInterrogation && !cop.Ped.isGettingIntoAVehicle)
                                {
                                    // The && binds tighter than ||, so a cop tails when it is red
                                    // and beyond the red range, or at any level beyond the yellow
                                    // range. With a red range of 20 and a yellow range of 40, a
                                    // red cop at 30 tails but a yellow cop at 30 does not.
                                    if (cop.Alert.Level >= AlertLevel.RED && cop.Distance > INI.Investigation_RedAlertRange || cop.Distance > INI.Investigation_YellowAlertRange)
                                    {
                                        cop.Investigation.TailPlayer();
                                    }
                                }
                            }
                        }
                    }
                }

                lastFastTimerTime = fastEventTimer.ElapsedTime;
            }
        }

        /// <summary>
        /// Only the first matching branch runs. The bribe key toggles the mod while the modifier is
        /// held and otherwise opens a bribe. Any other key during bribing goes to the bribe handler
        /// without the isEnabled check.
        /// </summary>
        private void Main_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == INI.ShowStarsKey)
            {
                if (isEnabled)
                {
                    HUD.ShowWarrantStars(true);
                    HUD.ShowVehicleStars(true);
                }
            }
            else if (e.Key == INI.BribeKey)
            {
                if (isKeyPressed(INI.ModToggleModifierKey))
                {
                    if (isEnabled)
                    {
                        DisableMod();
                    }
                    else
                    {
                        EnableMod();
                    }
                }
                else
                {
                    if (isEnabled && INI.EnableBribes)
                    {
                        BribeMtg.HandleBribeKeys(sender, e);
                    }
                }
            }
            else if (Chase.InProgress && e.Key == INI.SurrenderKey)
            {
                Chase.HandleSurrenderKeyDown();
            }
            else if (PlayerState.Activity == PlayerActivity.Bribing)
            {
                BribeMtg.HandleBribeKeys(sender, e);
            }
        }

        private void Main_KeyUp(object sender, KeyEventArgs e)
        {
            // Releasing the surrender key only matters while the player is surrendering.
            if (e.Key == INI.SurrenderKey && PlayerState.Activity == PlayerActivity.Surrendering)
            {
                Chase.HandleSurrenderKeyUp();
            }
        }
    } 
}
