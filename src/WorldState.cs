/*
 * Keeps night and rain flags, refreshed by Update and once at construction. They are set from game
 * hour (0 to 5 or 20 to 23 counts as night) and weather only when characters 2 to 9 of the
 * player's CurrentRoom string are all "0"; otherwise both are false.
 */
using GTA;

namespace ArrestWarrant
{
    public class WorldState
    {
        public bool IsNight { get; private set; }
        public bool IsRaining { get; private set; }

        public WorldState()
        {
            Update();
        }

        public void Update()
        {            
            if (Main.PlayerPed.CurrentRoom.ToString().Substring(2, 8) == "00000000")
            {
                IsNight = World.CurrentDate.Hour < 6 || World.CurrentDate.Hour > 19;
                IsRaining = World.Weather == Weather.Raining || World.Weather == Weather.ThunderStorm;
            }
            else
            {
                IsNight = IsRaining = false;
            }
        }
    }
}
