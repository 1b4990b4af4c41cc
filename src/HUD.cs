using System;
using System.Linq;
using GTA;
using GTA.Native;
using System.Windows.Forms;
using System.Drawing;

namespace ArrestWarrant
{
    // wrapper for in-game notifications and user-specified warnings
    public class HUD
    {
        // private stuff
        private int waitSecs;                // wait time before we can send another notification or print new stats
        private bool areStatsEnabled;        // show nearest cops?
        private int warrantStarWaitSecs;     // wait time to hide stars (in readable form)
        private int vehicleStarWaitSecs;     // ditto
        private int iconBlueTint;            // icon tint
        private int iconRedTint;             // ditto
        private bool showingWarrantStars;    // are stars being shown now?
        private bool showingVehicleStars;    // ditto

        // Returns true if player has to wait before we can show notifications or
        // cops won't show stats when user calls TogglePoliceStats command
        public bool IsWaiting { get { return waitSecs > 0; } }
        public int MsgMillisecs { get; private set; }    // converted num of milliseconds to display messages


        /**
         * Methods
         */
        public HUD()
        {
            // Computed only here, so it won't follow later changes to MsgSeconds.
            this.MsgMillisecs = Main.INI.MsgSeconds * 1000;

            // stars over the radar?
            showingWarrantStars = Main.INI.AlwaysShowStars;
            showingVehicleStars = Main.INI.AlwaysShowStars;
        }


        public void Update()
        {
            // stop displaying notifications after specified # seconds
            if (waitSecs > 0)
            {
                // Every counter here drops by one per Update call, so they count seconds only if
                // Update runs once a second.
                waitSecs--;
            }

            // hide stars?
            if (warrantStarWaitSecs > 0)
            {
                warrantStarWaitSecs--;

                // once timer is zero...
                if (warrantStarWaitSecs == 0 && !Main.INI.AlwaysShowStars)
                {
                    HideWarrantStars();
                }
            }

            // hide vehicle stars
            if (vehicleStarWaitSecs > 0)
            {
                vehicleStarWaitSecs--;

                if (vehicleStarWaitSecs == 0 && !Main.INI.AlwaysShowStars)
                {
                    HideVehicleStars();
                }
            }

            // show cop updates
            if (areStatsEnabled && !this.IsWaiting
                && Main.CopMgr.Cops.Count > 0 && Game.LocalPlayer.WantedLevel == 0)
            {
                ShowNearestCopStats();
            }
        }


        // +Waits waitSeconds before NEXT notification
        public void Wait(int waitSeconds)
        {
            this.waitSecs = waitSeconds;
        }


        public string GetNotorietyText()
        {
            if (Main.Warrant.Notoriety == 0)
            {
                return "0";
            }

            // For example, notoriety 40 with rating 1 gives "40 (1 star)", and with rating 3 gives
            // "40 (3 stars)".
            return (Main.Warrant.Notoriety + " ("
                + Main.Warrant.Rating + " star" + GetPlurality(Main.Warrant.Rating) + ")");
        }


        // +Shows a message that the player was identified for a crime
        public void ShowIDNotification(string crimeMsg)
        {
            this.ShowMsgAndWait("Identified for " + crimeMsg);
        }



        // +Shows a witness alert or wanted notification
        //  with a custom user msg
        public void ShowCrime(string crimeMsg)
        {
            this.ShowMsgAndWait("Crime spotted: " + crimeMsg);
        }



        // +Shows witness alert for reckless driving
        public void ShowRecklessCrimes(bool[] seenRecklessCrimes)
        {
            // Each reckless crime seen adds a second. For example, MsgSeconds 4 with two crimes
            // shows the message and blocks the next one for 6 seconds.
            int displaySecs = Main.INI.MsgSeconds + seenRecklessCrimes
                .Count(seen => seen == true);

            this.ShowMsgAndWait("Reckless driving spotted: "
                + Alert.GetRecklessCrimeNames(seenRecklessCrimes), displaySecs);
        }


        public void ShowGrayStarsCountdown(int grayTicks)
        {
            // Remaining time is GrayStarsSecs per wanted star minus elapsed ticks. For example, 10
            // per star at 3 stars after 12 ticks shows "18s".
            int seconds = Main.INI.GrayStarsSecs * Game.LocalPlayer.WantedLevel - grayTicks;

            Game.DisplayText(seconds + "s to chase end", 1500);
        }


        // +Shows any generic msg
        public void ShowMsgAndWait(string msg)
        {
            Game.DisplayText(msg, this.MsgMillisecs);
            // Blocks further notifications and stats until Update counts this back to zero.
            waitSecs = Main.INI.MsgSeconds;
        }


        // Shows a notification for custom length of seconds
        //
        // seconds: seconds to show notification
        public void ShowMsgAndWait(string msg, int seconds)
        {
            Game.DisplayText(msg, seconds * 1000);
            // Unlike the one-argument overload, the wait follows the custom length.
            waitSecs = seconds;
        }


        // +Returns an "s" if passed a number other than one (e.g. "2 star" => "2 stars")
        private string GetPlurality(int num)
        {
            // Zero and negative numbers also get the "s".
            if (num == 1)
            {
                return String.Empty;
            }

            return "s";
        }


        public void ToggleNearestCopStats(ParameterCollection parameters)
        {
            this.areStatsEnabled = !areStatsEnabled;
        }

        private void ShowNearestCopStats()
        {
            Cop nearestCop = Main.CopMgr.GetNearest(false); // null if no ents in radius or cops is empty

            if (nearestCop == null || !Game.Exists(nearestCop.Ped))
            {
                return;
            }

            // Main stats
            string stats = String.Empty;
            stats += "Status: " + nearestCop.Status + Environment.NewLine
                + "Alert: " + nearestCop.Alert.Level + "%   " + nearestCop.Alert.Peak + "% peak   ("
                    + nearestCop.Alert.Status + ", " + nearestCop.Alert.Change + "% change)" + Environment.NewLine
                + "Can see: " + nearestCop.CanSeePlayer + Environment.NewLine
                + "Normal behavior: " + nearestCop.Alert.TicksSeenWithoutAlert + " sec" + Environment.NewLine
                + (nearestCop.InvestigationTicks > 0 ? "Investigated for " + nearestCop.InvestigationTicks
                + " sec" + Environment.NewLine : string.Empty)
                + "Distance: " + Math.Round(nearestCop.Distance, 2)
                    + " " + GetCardinalDirection(Main.PlayerPed.Position, nearestCop.Ped.Position)
                + Environment.NewLine;

            // Crowd size is listed only once it reaches the crowd weighting threshold.
            if (Main.PlayerState.CrowdSize >= Main.INI.Weight_CrowdMinSize)
            {
                stats += Environment.NewLine + "Crowd size: " + Main.PlayerState.CrowdSize + Environment.NewLine;
            }

            // Navigation stats
            if (nearestCop.Investigation != null)
            {
                stats += Environment.NewLine
                    + "Dist. to nav point: " + Math.Round(nearestCop.Ped.Position
                        .DistanceTo(nearestCop.Investigation.LastSawPlayer), 2) + Environment.NewLine;

                if (nearestCop.Investigation.IsCatchingUp)
                {
                    stats += "Catching up" + Environment.NewLine;
                }

                if (nearestCop.Investigation.HasWarned)
                {
                    stats += "Told player to stop" + Environment.NewLine;
                }

                if (nearestCop.Investigation.LostPlayerTicks > 0)
                {
                    stats += "Lost player " + nearestCop.Investigation.LostPlayerTicks + " sec ago"
                        + Environment.NewLine;

                    if (nearestCop.Investigation.NumGuesses > 0)
                    {
                        stats += "Guesses: " + nearestCop.Investigation.NumGuesses + Environment.NewLine;
                    }
                }
            }

            Game.DisplayText(stats);
        }


        private string GetCardinalDirection(Vector3 origin, Vector3 otherCoord)
        {
            // The vector points from the other coordinate toward origin, so a heading near ±180
            // means the other point lies north of origin. The sign of the heading picks the east
            // or west half.
            float opp = (Vector3.Normalize(origin - otherCoord)).ToHeading();
            float absOpp = Math.Abs(opp);

            // Each of the eight sectors spans 22.5 degrees either side of its center. For example,
            // absOpp 170 gives 180 - 170 = 10, which is within 22.5, so "N".
            if (180 - absOpp <= 22.5) return "N";
            if (absOpp <= 22.5) return "S";
            if (opp > 0)
            {
                if (Math.Abs(90 - absOpp) <= 22.5) return "E";
                // On each side, headings from 112.5 to 157.5 are the northern diagonal and 22.5 to
                // 67.5 the southern one.
                if (absOpp >= 112.5) return "NE";
                return "SE";
            }
            if (opp < 0)
            {
                if (Math.Abs(90 - absOpp) <= 22.5) return "W";
                if (absOpp >= 112.5) return "NW";
                return "SW";
            }

            return "WAT"; // Something went wrong
        }

        
        // STAR OVERLAY DISPLAY

        // true if showing stars at any level (wanted or moving)
        public bool ShowingStars { get { return this.showingWarrantStars || this.showingVehicleStars; } }
        public Texture StarIcon { get; set; }
        public Texture IdentifiedEyeIcon { get; set; }


        // +Shows wanted star overlay on top left for set amount of time,
        // unless no stars and random warrant
        public void ShowWarrantStars(bool evenIfZero = false)
        {
            // Skipped only when hiding at zero is on and there is neither a rating nor an
            // identified wanted level; evenIfZero overrides this.
            if (!evenIfZero && Main.INI.WarrantStars_HideWhenZero && Main.Warrant.Rating <= 0
                    && Main.Chase.IDedWantedLevel <= 0)
            {
                return;
            }

            showingWarrantStars = true;
            // Each call restarts the countdown, so repeated calls keep the stars up.
            warrantStarWaitSecs = Main.INI.ShowStarsSeconds;
        }


        // +Shows vehicle wanted stars overlay when driving, if necessary
        public void ShowVehicleStars(bool evenIfZero = false)
        {
            if (!evenIfZero && Main.INI.VehicleStars_HideWhenZero
                    && !Main.PlayerState.WantedVehicle)
            {
                return;
            }

            showingVehicleStars = true;
            vehicleStarWaitSecs = Main.INI.ShowStarsSeconds;
        }


        // +HIDES warrant stars overlay manually
        private void HideWarrantStars()
        {
            this.showingWarrantStars = false;
            warrantStarWaitSecs = 0;      // total safety: ensure starWaitSecs is zero

            // Clearing the tints means the next show starts without a leftover flash.
            this.iconRedTint = this.iconBlueTint = 0;
        }


        // +HIDES vehicle stars overlay manually
        private void HideVehicleStars()
        {
            this.showingVehicleStars = false;
            vehicleStarWaitSecs = 0;
        }


        // +Flashes stars (in this case, lightens) to show higher warrant
        //  Indentified in pursuit
        public void FlashStars(int red, int blue)
        {
            // Tints are ignored while nothing is shown, so a flash can't appear when the overlay
            // is next shown.
            if (ShowingStars)
            {
                this.iconRedTint = red;
                this.iconBlueTint = blue;
            }
        }


        // +Call in "DrawingStars" event. Draws npc's stars correctly
        public void DrawStars(object sender, GraphicsEventArgs e)
        {
            if (!ShowingStars || Main.PlayerPed.isDead)
            {
                return;
            }

            if (showingWarrantStars)
            {
                // Wanted (with warrant) and player's stars
                DrawWarrantStars(sender, e);
            }

            // && binds tighter than ||. Stars are drawn when the vehicle is wanted and the option
            // is on, or when the player sits in a vehicle while the vehicle overlay is active.
            if (Main.PlayerState.WantedVehicle
                && Main.INI.VehicleStars_ShowWhileDriving
                || (Main.PlayerPed.isSittingInVehicle()
                    && showingVehicleStars))
            {
                // Vehicle wanted stars
                DrawVehicleStars(sender, e);
            }
        }


        // +Displays wanted stars and ID'd info
        // NOTE Sort of large so it's clear in small resolutions
        private void DrawWarrantStars(object sender, GraphicsEventArgs e)
        {
            // Star size follows screen height. For example, height 720 at size 1 gives 21.6 px
            // stars. The row starts 8.6 star widths from the right edge: 6 stars plus room for the
            // countdown text or eye icon.
            float starSize = Main.INI.WarrantStars_Size * Game.Resolution.Height * 0.03f;
            float left = Main.INI.WarrantStars_PositionX + Game.Resolution.Width - starSize * 8.6F;
            float top = Main.INI.WarrantStars_PositionY + starSize * 0.5F;
            RectangleF bounds;
            // toColor is set once before the loop, not for each star. Thresholds only pass more
            // often as star falls from 6 to 1, so once a star gets a color, every lower star gets
            // at least as bright a one.
            Color toColor = Color.FromArgb(30, 30, 30);

            // in case for some reason this is still going...
            if (iconRedTint > 0)
            {
                // Tints fade by 10 on each frame drawn, so FlashStars(100, 0) fades out over 10
                // frames.
                iconRedTint -= 10;
            }

            if (iconBlueTint > 0)
            {
                iconBlueTint -= 10;
            }

            for (int star = 6; star > 0; star--)
            {
                // wanted
                if (Main.Chase.InProgress)
                {
                    // show rating
                    if (Main.Warrant.Rating >= star)
                    {
                        toColor = Color.FromArgb(255 - iconBlueTint, 255 - iconBlueTint, 255);
                    }
                    // show ided stars = we're trying to escape
                    else if (Main.Chase.IDedWantedLevel >= star)
                    {
                        toColor = Color.FromArgb(30, 30, 30 + iconBlueTint);
                    }
                } 
                // idle
                else
                {
                    // warrant / notoriety
                    if (Main.Warrant.Rating >= star)
                    {
                        // from high-alert cops in area, basically seen by eyewitnesses!
                        if (Main.Chase.HighAlertWantedLevel >= star)
                        {
                            toColor = Color.FromArgb(255, 255 - iconRedTint, 255 - iconRedTint);
                        }
                        // nothing - simple display
                        else
                        {
                            toColor = Color.FromArgb(255, 255, 255);
                        }
                    }
                    // searching for player
                    else if (Main.Chase.HighAlertWantedLevel >= star)
                    {
                        toColor = Color.FromArgb(30 + iconRedTint, 30, 30);
                    }
                }

                bounds = new RectangleF(left, top, starSize, starSize);
                e.Graphics.DrawSprite(this.StarIcon, bounds, toColor);
                left += starSize;
            }

            // The high-alert countdown takes precedence over the identified eye icon.
            if (Main.Chase.HighAlertSecs > 0 && !Main.Chase.InProgress)
            {
                left += starSize * 0.25F;
                top += starSize * 0.075F;
                bounds = new RectangleF(left, top, starSize, starSize);
                toColor = Color.FromArgb(255, 255 - iconRedTint, 255 - iconRedTint);
                e.Graphics.DrawText(Main.Chase.HighAlertSecs + "s", bounds,
                    TextAlignment.VerticalCenter | TextAlignment.NoClip, toColor);
            }
            else if (Main.Chase.NumCopsIdentified > 0)
            {
                left += starSize * 0.25F;
                bounds = new RectangleF(left, top, starSize, starSize);
                toColor = Color.FromArgb(255 - iconBlueTint, 255 - iconBlueTint, 255);
                e.Graphics.DrawSprite(this.IdentifiedEyeIcon, bounds, toColor);
            }
        }


        private void DrawVehicleStars(object sender, GraphicsEventArgs e)
        {
            RectangleF radar = e.Graphics.GetRadarRectangle(FontScaling.FontSize);
            // Vehicle stars follow radar width. Six stars at 0.125 each span three quarters of the
            // radar. Starting 3 star widths left of its middle centers the row, 1.75 star widths
            // above its top.
            float starSize = Main.INI.VehicleStars_Size * radar.Width * 0.125F;
            float left = Main.INI.VehicleStars_PositionX + radar.X + radar.Width * 0.5F - starSize * 3;
            float top = Main.INI.VehicleStars_PositionY + radar.Y - starSize * 1.75F;
            // Unfilled stars are semi-transparent dark; once one star turns white, every lower
            // star stays white.
            Color toColor = Color.FromArgb(120, 30, 30, 30);

            for (int star = 6; star > 0; star--)
            {
                if (Main.Warrant.GetVehicleWantedLevel(Main.PlayerVehicle) >= star)
                {
                    toColor = Color.White;
                }

                RectangleF bounds = new RectangleF(left, top, starSize, starSize);
                e.Graphics.DrawSprite(this.StarIcon, bounds, toColor);
                left += starSize;
            }
        }
    }
}
