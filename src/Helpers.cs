using System;
using GTA;
using GTA.Native;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ArrestWarrant
{
    /// <summary>
    /// Stateless wrappers around natives and world queries. Most return false or an empty result
    /// for peds or vehicles that no longer exist.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// One shared instance, so rapid calls do not draw from generators seeded with the same
        /// clock value.
        /// </summary>
        private static Random random = new Random();

        /// <summary>
        /// Get a random number between two ints (inclusive min, inclusive max)
        /// </summary>
        /// <param name="inclusiveMin">Lower bound of the range (inclusive)</param>
        /// <param name="inclusiveMax">Upper bound of the range (inclusive)</param>
        /// <returns>A random number in the range (inclusive)</returns>
        public static int GetRandomNum(int inclusiveMin, int inclusiveMax)
        {
            // Random.Next excludes its upper bound, hence the +1. (1, 100) yields 1 to 100.
            // Requires inclusiveMin <= inclusiveMax < int.MaxValue, because the +1 would overflow.
            return random.Next(inclusiveMin, inclusiveMax + 1);
        }

        /// <summary>
        /// Returns the larger of the 2 numbers provided.
        /// </summary>
        /// <param name="firstNum"></param>
        /// <param name="secondNum"></param>
        /// <returns>The larger number</returns>
        public static int GetLarger(int firstNum, int secondNum)
        {
            return firstNum > secondNum ? firstNum : secondNum;
        }

        /// <summary>
        /// Gets the player's ID.
        /// </summary>
        /// <returns>The player's ID</returns>
        public static int GetPlayerID()
        {
            return Function.Call<int>("GET_PLAYER_ID");
        }

        //World.GetPeds() and World.GetVehicles() can throw a non-existing object exception
        //We wrap the functions so we can catch this error
        public static Ped[] GetPeds(Vector3 position, float range)
        {
            Ped[] allPeds = new Ped[0]; //need to initialize it here or it becomes unasigned becasue it's wrapped in try

            try {
                allPeds = World.GetPeds(position, range);
            }
            catch (NonExistingObjectException) {
            }

            // On an exception the result is an empty array, never null, so callers can enumerate
            // it directly.
            return allPeds;
        }

        public static Vehicle[] GetVehicles(Vector3 position, float range)
        {
            Vehicle[] allVehicles = new Vehicle[0]; //need to initialize it here or it becomes unasigned becasue it's wrapped in try

            try {
                allVehicles = World.GetVehicles(position, range);
            }
            catch (NonExistingObjectException)  {
            }

            return allVehicles;
        }

        /// <summary>
        /// Whether firstChar has spotted otherChar.
        /// </summary>
        /// <param name="firstChar"></param>
        /// <param name="otherChar"></param>
        /// <returns>
        /// True if firstChar has spotted otherChar
        /// </returns>
        public static bool CanCharSeeChar(Ped firstChar, Ped otherChar)
        {
            // Peds that do not exist give false without calling the native.
            if (Game.Exists(firstChar) && Game.Exists(otherChar))
            {
                return Function.Call<bool>("HAS_CHAR_SPOTTED_CHAR", firstChar, otherChar);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Whether firstChar has spotted otherChar in front of it.
        /// </summary>
        /// <param name="firstChar"></param>
        /// <param name="otherChar"></param>
        /// <returns>
        /// True if firstChar has spotted otherChar in front of it
        /// </returns>
        public static bool CanCharSeeCharInFront(Ped firstChar, Ped otherChar)
        {
            if (Game.Exists(firstChar) && Game.Exists(otherChar))
            {
                return Function.Call<bool>("HAS_CHAR_SPOTTED_CHAR_IN_FRONT", firstChar, otherChar);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Calculates the sum of the absolute velocity of a ped along X axis and along Y axis,
        /// which estimates the ped's speed parallel to the ground.
        /// </summary>
        /// <param name="p"></param>
        /// <returns>A number representing the ped's speed parallel to the ground.</returns>
        public static float GetHorizontalSpeed(Ped p)
        {
            // This overestimates diagonal speed. A velocity of (3, 4) gives 7, where the true
            // ground speed is 5.
            return Math.Abs(p.Velocity.X) + Math.Abs(p.Velocity.Y);
        }

        /// <summary>
        /// Calculates the volume of a Weapon's model
        /// </summary>
        /// <returns>The volume of the Weapon's model</returns>
        public static float GetWeaponVolume(Weapon weap)
        {
            try {
                Vector3 weaponModelDims = Model.GetWeaponModel(weap).GetDimensions(); //Dimensions contain 3D space values X, Y, Z
                return weaponModelDims.X * weaponModelDims.Y * weaponModelDims.Z; //Volume = width * depth * height
            }
            catch (Exception) {
                return 0;
            }
        }
        
        /// <summary>
        /// Whether the passed vehicle is an automobile or bike, essentially.
        /// </summary>
        public static bool IsRoadVehicle(Vehicle v)
        {
            return !v.Model.isTrain && !v.Model.isHelicopter && !v.Model.isBoat;
        }

        /// <summary>
        /// Returns whether local player is in a LSPD, LSFD, or LSMD vehicle.
        /// </summary>
        /// <param name="v">Local player vehicle</param>
        /// <returns></returns>
        public static bool IsEmergencyVehicle(Vehicle v)
        {
            return Function.Call<bool>("IS_CHAR_IN_ANY_POLICE_VEHICLE", Main.PlayerPed) || Main.PlayerVehicle.Name == "AMBULAN" || Main.PlayerVehicle.Name == "FIRETRUK";
        }

        /// <summary>
        /// Determines whether a Ped is the driver of any vehicle.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="v"></param>
        /// <returns> True if driver; false if not.</returns>
        public static bool IsDriver(Ped p, Vehicle v)
        {
            if (Game.Exists(v))
            {
                Ped driver = v.GetPedOnSeat(VehicleSeat.Driver);
                // False if the vehicle, the driver or p does not exist.
                return Game.Exists(driver) && Game.Exists(p) && driver == p;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a List of Peds as passengers in a Vehicle.
        /// </summary>
        /// <param name="v">The Vehicle.</param>
        /// <param name="includeDriver">Whether to include the driver.</param>
        /// <param name="includePlayerGroup">Whether to include Player Group members.</param>
        /// <returns>List of Peds.</returns>
        public static List<Ped> GetPassengers(Vehicle v, bool includeDriver = true, bool includePlayerGroup = true)
        {
            var passengers = new List<Ped>();

            // Starting one past Driver excludes the driver. Seats are kept when Driver (or the
            // next seat) <= seat < PassengerSeats, compared as VehicleSeat values.
            int driverIndex = includeDriver ? (int)VehicleSeat.Driver : (int)VehicleSeat.Driver + 1;
            int lastSeatIndex = v.PassengerSeats;

            foreach (VehicleSeat seat in Enum.GetValues(typeof(VehicleSeat)))
            {
                if (seat >= (VehicleSeat)driverIndex && seat < (VehicleSeat)lastSeatIndex)
                {
                    Ped passenger = v.GetPedOnSeat(seat);
                    // Player group members are dropped only when includePlayerGroup is false.
                    if (Game.Exists(passenger) && (!Game.LocalPlayer.Group.isMember(passenger) || includePlayerGroup))
                    {
                        passengers.Add(passenger);
                    }
                }
            }

            return passengers;
        }
         
        /// <summary>
        /// Returns a List of Cops as passengers in a Vehicle.
        /// </summary>
        /// <param name="v">The Vehicle.</param>
        /// <param name="includeDriver">Whether to include the driver.</param>      
        /// <returns>List of Cops.</returns>
        public static List<Cop> GetPassengerCops(Vehicle v, bool includeDriver)
        {
            var cops = new List<Cop>();

            int driverIndex = includeDriver ? (int)VehicleSeat.Driver : (int)VehicleSeat.Driver + 1;
            int lastSeatIndex = v.PassengerSeats;

            foreach (VehicleSeat seat in Enum.GetValues(typeof(VehicleSeat)))
            {
                if (seat >= (VehicleSeat)driverIndex && seat < (VehicleSeat)lastSeatIndex)
                {
                    Cop cop = Main.CopMgr.GetCopFromPed(v.GetPedOnSeat(seat));
                    // Peds not tracked by the cop manager, and cops whose ped is gone, are
                    // skipped.
                    if (cop != null && Game.Exists(cop.Ped))
                    {
                        cops.Add(cop);
                    }
                }
            }

            return cops;
        }

        /// <summary>
        /// Determines whether a Vector3 position is on a road.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="horizontalRange"></param>
        /// <param name="verticalRange"></param>
        /// <returns>True if on a road; false if not.</returns>
        public static bool IsInRangeOfStreet(Vector3 position, float horizontalRange, float verticalRange)
        {
            Vector3 nextPositionOnStreet = World.GetNextPositionOnStreet(position);

            // Horizontal and vertical gaps are checked separately. A point on a bridge right above
            // a road passes the 2D test but fails on Z.
            return horizontalRange >= position.DistanceTo2D(nextPositionOnStreet) && Math.Abs(position.Z - nextPositionOnStreet.Z) <= verticalRange;
        }

        public static bool IsAnyoneStandingInRangeOfPed(Ped thePed, float range, bool includePlayer)
        {
            Ped[] peds = Helpers.GetPeds(thePed.Position, range);
            // Standing means a horizontal speed of exactly 0. thePed is always excluded, and the
            // player is excluded unless includePlayer is true.
            return peds.Any(p => Game.Exists(p) && p != thePed && (p != Main.PlayerPed || includePlayer) && GetHorizontalSpeed(p) == 0);
        }
    }
}
