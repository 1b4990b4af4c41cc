/*
 * Keeps the player's crime counts per star level, scores them into a notoriety total and a rating
 * from 0 to 6, and saves the counts to a text file in the scripts folder. It also keeps a map of
 * vehicles that police know about, with a wanted level for each. Stolen-vehicle detection feeds
 * that map: CheckForStolenVehicles marks a pending carjack or hotwire when the player starts
 * entering a car and confirms it once they are seated. Later, ReportStolenVehicles may add the car
 * to the map after a minimum count and a random roll. UpdateStolenVehicles runs prune, check and
 * report in that order, and each call adds one to every tracked vehicle's counter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GTA;
using GTA.Native;

namespace ArrestWarrant
{
    public class Warrant
    {
        /// <summary>
        /// Six counts indexed by star level minus one, matching the order written by Save; each
        /// count is weighted by the same index of StarNotoriety.
        /// </summary>
        public int[] Crimes { get; private set; }
        
        /// <summary>
        /// Vehicles police know of, mapped to a wanted level; reported stolen cars enter at level
        /// 1.
        /// </summary>
        public Dictionary<Vehicle, int> Vehicles { get; private set; }

        public int Notoriety { get; private set; }
		
		public int Rating { get; private set; }

        /// <summary>
        /// Confirmed thefts mapped to a counter that ReportStolenVehicles raises by one per call;
        /// the settings compare it against minimum and maximum seconds.
        /// </summary>
        private Dictionary<Vehicle, int> carjackedVehicles = new Dictionary<Vehicle, int>();
        private Dictionary<Vehicle, int> stolenParkedVehicles = new Dictionary<Vehicle, int>();
        /// <summary>
        /// Owner lists for carjacked cars, indexed by the car's position among carjackedVehicles
        /// keys; it is inserted at that position on confirmation and removed at the same index when
        /// pruned.
        /// </summary>
        private List<List<Ped>> carjackedOwnerList = new List<List<Ped>>();
        /// <summary>
        /// Occupants and car of a carjack or hotwire still in progress, held from the moment the
        /// player starts entering until they are seated or the attempt is dropped.
        /// </summary>
        private List<Ped> tempCarjackedOwnerList = new List<Ped>();
        private Vehicle tempStolenVehicle;


        /// <summary>
        /// Crimes must be allocated before Load fills it, and the rating is then computed from the
        /// loaded counts; a missing save file leaves all counts at zero.
        /// </summary>
        public Warrant()
        {            
            Crimes = new int[6];
            Load();
            UpdateNotorietyAndRating();
            Vehicles = new Dictionary<Vehicle, int>();
        }

        /// <summary>
        /// Notoriety is the sum of Crimes[i] * StarNotoriety[i]. Rating is the first i+1 for which
        /// Notoriety &lt; StarNotoriety[i+1], and 6 if none fits. For example, with
        /// StarNotoriety[0] = 1 and StarNotoriety[1] = 5, two 1-star crimes give Notoriety 2, which
        /// is below 5, so Rating is 1.
        /// </summary>
        public void UpdateNotorietyAndRating()
        {
            Notoriety = 0;
            for (int i = 0; i < Crimes.Length; i++)
            {
                Notoriety += Crimes[i] * Main.INI.StarNotoriety[i];
            }

            // The loop below can only yield 1 to 6, so zero notoriety is handled here as rating 0.
            if (Notoriety == 0)
            {
                Rating = 0;
            }
            else
            {
                for (int i = 0; i < 5; i++)
                {
                    if (Notoriety < Main.INI.StarNotoriety[i + 1])
                    {
                        Rating = i + 1;
                        return;
                    }
                }
                Rating = 6;
            }
        }

        /// <summary>
        /// Zeroes every count, aborts the chase and drops all vehicle tracking, so the recomputed
        /// rating ends at 0.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < 6; i++)
            {
                Crimes[i] = 0;
            }
            Main.Chase.Abort();
            ClearVehicles();            
            if (Main.INI.PlayMusic_CrimeRemoved)
            {
                Function.Call("TRIGGER_MISSION_COMPLETE_AUDIO", 24);
            }
            Game.DisplayText("Arrest warrant cleared", Main.HUD.MsgMillisecs);
            UpdateNotorietyAndRating();
        }

        /// <summary>
        /// The index must be 0 to 5; anything else throws before the rating is recomputed.
        /// </summary>
        public void AddCrime(int wantedLevelIndex)
        {
            Crimes[wantedLevelIndex]++;
            UpdateNotorietyAndRating();
        }

        /// <summary>
        /// Dictionary.Add throws if the vehicle is already listed; SetVehicleWantedLevel removes it
        /// first and so also works for new vehicles.
        /// </summary>
        public void AddWantedVehicle(Vehicle v, int wantedLevel)
        {
            Vehicles.Add(v, wantedLevel);
        }

        public void SetVehicleWantedLevel(Vehicle v, int wantedLevel)
        {
            Vehicles.Remove(v);
            Vehicles.Add(v, wantedLevel);
        }

        /// <summary>
        /// For a vehicle not in the map, FirstOrDefault returns a default pair whose Value is 0, so
        /// unknown vehicles read as level 0.
        /// </summary>
        public int GetVehicleWantedLevel(Vehicle v)
        {
            try
            {
                return Vehicles.FirstOrDefault(keyValPair => keyValPair.Key == v).Value;
            }
            catch (InvalidOperationException)
            {
                return 0;
            }
        }
                
        /// <summary>
        /// Walks backwards by position so that a removal does not shift entries not yet visited. It
        /// drops vehicles that no longer exist and the player's current car while the player is
        /// respraying it.
        /// </summary>
        public void PruneWantedVehicles()
        {
            for (int i = Vehicles.Count - 1; i >= 0; i--)
            {
                var v = Vehicles.ElementAt(i).Key;
                if (!v.Exists() || Main.PlayerState.Activity == PlayerActivity.Respraying && v == Main.PlayerVehicle) 
                {
                    Vehicles.Remove(v);
                }
            }
        }

        public void UpdateStolenVehicles()
        {
            PruneStolenVehicles();
            CheckForStolenVehicles();
            ReportStolenVehicles();
        }

        /// <summary>
        /// Works as a small state machine on PlayerState.Activity: in the default state, entering a
        /// car that is not already tracked or owned starts Carjacking or Hotwiring. In those states
        /// it waits until the player is seated in that same car, then commits the theft and resets
        /// to None.
        /// </summary>
        private void CheckForStolenVehicles()
        {
            // With no current player vehicle, any pending owner list is discarded, but the
            // activity is left as it is.
            if (!Game.Exists(Main.PlayerVehicle))
            {
                tempCarjackedOwnerList.Clear();
                return;
            }            

            switch (Main.PlayerState.Activity)
            {
                case PlayerActivity.Carjacking:
                case PlayerActivity.Hotwiring:

                // The player ended up in a different car, or the target vanished, so the attempt
                // is dropped.
                if (!tempStolenVehicle.Exists() || Main.PlayerVehicle != tempStolenVehicle)
                {
                    Main.PlayerState.Activity = PlayerActivity.None;
                    tempCarjackedOwnerList.Clear();                    
                }
                else if (Main.PlayerPed.isSittingInVehicle())
                {
                    if (Main.PlayerState.Activity == PlayerActivity.Carjacking)
                    {
                        // The owners are copied into a new list so that later clearing or
                        // replacing the pending list cannot change the stored one.
                        carjackedVehicles.Add(Main.PlayerVehicle, 0);
                        carjackedOwnerList.Insert(carjackedVehicles.Keys.ToList().IndexOf(Main.PlayerVehicle), new List<Ped>(tempCarjackedOwnerList));
                    }
                    else if (Main.PlayerState.Activity == PlayerActivity.Hotwiring)
                    {
                        stolenParkedVehicles.Add(Main.PlayerVehicle, 0);
                    }
                    // Adding the car to the player's own vehicles stops a later re-entry from
                    // being treated as a new theft by the check in the default branch.
                    Main.PlayerState.Vehicles.Add(Main.PlayerVehicle);
                    Main.PlayerState.Activity = PlayerActivity.None;
                }
                break;


                default:
                if (Main.PlayerPed.isGettingIntoAVehicle)
                {
                    if (Main.PlayerVehicle.Model.isTrain == false
                        && !carjackedVehicles.ContainsKey(Main.PlayerVehicle)
                        && !stolenParkedVehicles.ContainsKey(Main.PlayerVehicle)
                        && !Main.PlayerState.Vehicles.Contains(Main.PlayerVehicle))
                    {
                        // If the car has any occupants returned here, entering it counts as a
                        // carjack and those peds are kept as its owners.
                        tempCarjackedOwnerList = Helpers.GetPassengers(Main.PlayerVehicle, true, false);
                        if (tempCarjackedOwnerList.Count > 0)
                        {
                            Main.PlayerState.Activity = PlayerActivity.Carjacking;
                            tempStolenVehicle = Main.PlayerVehicle;
                        }
                        else if (Main.PlayerVehicle.DoorLock == DoorLock.CanBeBrokenInto
                            ||  Main.PlayerVehicle.EngineRunning)
                        {
                            Main.PlayerState.Activity = PlayerActivity.Hotwiring;
                            tempStolenVehicle = Main.PlayerVehicle;
                        }
                    }
                }                
                break;
            }
        }

        /// <summary>
        /// Raises each live vehicle's counter by one, then reports it when all of these hold: the
        /// counter has reached the minimum, a roll from 1 to 100 is at most the per-second chance
        /// (a chance of 10 passes on rolls 1 to 10), the car is not already wanted, and, for
        /// carjacks only, the two owner checks pass. A message is shown only when the reported car
        /// is the one the player is in.
        /// </summary>
        private void ReportStolenVehicles()
        {
            for (int i = carjackedVehicles.Count - 1; i >= 0; i--)
            {                
                var v = carjackedVehicles.ElementAt(i).Key;
                if (v.Exists())
                {
                    int secs = 1 + carjackedVehicles.ElementAt(i).Value;
                    carjackedVehicles.Remove(v);
                    carjackedVehicles.Add(v, secs);

                    if (carjackedVehicles.ElementAt(i).Value >= Main.INI.CarjackedVehicle_MinSecs
                        && Helpers.GetRandomNum(1, 100) <= Main.INI.StolenVehicle_ReportChancePerSec
                        && IsAnyCarjackedOwnerAlive(i)
                        && IsAnyCarjackedOwnerDeleted(i)
                        && !Vehicles.ContainsKey(v))
                    {                        
                        Vehicles.Add(v, 1);
                        if (Main.INI.ShowMsg_VehicleStolen 
                            && Game.Exists(Main.PlayerVehicle)
                            && v == Main.PlayerVehicle)
                        {
                            Main.HUD.ShowMsgAndWait("Stolen vehicle reported");
                        }
                    }
                    
                }
            }

            for (int i = stolenParkedVehicles.Count - 1; i >= 0; i--)
            {                
                var v = stolenParkedVehicles.ElementAt(i).Key;
                if (v.Exists())
                {
                    int secs = 1 + stolenParkedVehicles.ElementAt(i).Value;
                    stolenParkedVehicles.Remove(v);
                    stolenParkedVehicles.Add(v, secs);

                    if (stolenParkedVehicles.ElementAt(i).Value >= Main.INI.ParkedVehicle_MinSecs
                        && Helpers.GetRandomNum(1, 100) <= Main.INI.StolenVehicle_ReportChancePerSec
                        && !Vehicles.ContainsKey(v))
                    {
                        Vehicles.Add(v, 1);
                        if (Main.INI.ShowMsg_VehicleStolen
                            && Game.Exists(Main.PlayerVehicle)
                            && v == Main.PlayerVehicle)
                        {
                            Main.HUD.ShowMsgAndWait("Stolen vehicle reported");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the owners from the end, removing each one that exists but is not alive and well.
        /// It returns true at the first owner that is either alive and well or no longer exists,
        /// and false if none are left. Because it changes the list, calling it also prunes dead
        /// owners.
        /// </summary>
        private bool IsAnyCarjackedOwnerAlive(int vIndex)
        {
            for (int i = carjackedOwnerList[vIndex].Count - 1; i >= 0; i--)
            {                
                var owner = carjackedOwnerList[vIndex][i];
                if (owner.Exists() && owner.isAliveAndWell == false)
                {
                    carjackedOwnerList[vIndex].Remove(owner);
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when any remembered owner no longer exists in the world.
        /// </summary>
        private bool IsAnyCarjackedOwnerDeleted(int vehicleIndex)
        {            
            return carjackedOwnerList[vehicleIndex].Any(owner => !owner.Exists());
        }

        /// <summary>
        /// A carjacked car stays tracked only while it exists, no owner is back in its driver seat,
        /// it is not being or has not been resprayed, its counter is within the maximum, an owner
        /// passes IsAnyCarjackedOwnerAlive, and it is not yet in Vehicles. Otherwise it and its
        /// owner list at the same index are removed, so a car stops being tracked here once it has
        /// been reported.
        /// </summary>
        private void PruneStolenVehicles()
        {
            for (int i = carjackedVehicles.Count - 1; i >= 0; i--)
            {                
                var v = carjackedVehicles.ElementAt(i).Key;
                bool isOwnerInVehicle = false;
                if (v.Exists())
                {
                    var driver = v.GetPedOnSeat(VehicleSeat.Driver);
                    if (Game.Exists(driver))
                    {
                        foreach (var passenger in carjackedOwnerList[i])
                        {
                            if (passenger.Exists() && driver == passenger)
                            {
                                isOwnerInVehicle = true;
                            }
                        }
                    }
                }

                if (v.Exists()
                    && !isOwnerInVehicle
                    && ((Main.PlayerState.Activity != PlayerActivity.Respraying || v != Main.PlayerVehicle)
                    && (!Function.Call<bool>("HAS_CAR_BEEN_RESPRAYED", v)))
                    && carjackedVehicles.ElementAt(i).Value <= Main.INI.CarjackedVehicle_MaxSecs
                    && IsAnyCarjackedOwnerAlive(i)
                    && !Vehicles.ContainsKey(v))
                {
                    continue;
                }

                carjackedVehicles.Remove(v);
                carjackedOwnerList.RemoveAt(i);
            }

            // Parked thefts follow the same rules without the owner checks.
            for (int i = stolenParkedVehicles.Count - 1; i >= 0; i--)
            {                
                var v = stolenParkedVehicles.ElementAt(i).Key;
                if (v.Exists()
                    && ((Main.PlayerState.Activity != PlayerActivity.Respraying || v != Main.PlayerVehicle)
                    && !Function.Call<bool>("HAS_CAR_BEEN_RESPRAYED", v))                    
                    && stolenParkedVehicles.ElementAt(i).Value <= Main.INI.ParkedVehicle_MaxSecs
                    && !Vehicles.ContainsKey(v))
                {
                    continue;
                }

                stolenParkedVehicles.Remove(v);
            }
        }

        private void ClearVehicles()
        {
            Vehicles.Clear();
            carjackedVehicles.Clear();
            carjackedOwnerList.Clear();
            stolenParkedVehicles.Clear();
        }        

        /// <summary>
        /// The file format is two header lines followed by six integer lines, one per star level. A
        /// malformed or missing line makes int.Parse throw.
        /// </summary>
        private void Load()
        {
            string path = Path.Combine("scripts", "ArrestWarrant.dat");
            if (!File.Exists(path))
            {
                return;
            }

            StreamReader sr;            
            try
            {                
                sr = new StreamReader(path);
            }
            catch (IOException e)
            {
                Game.Console.Print(e.Message);
                Game.DisplayText(e.Message);
                return;
            }                        
            sr.ReadLine();
            sr.ReadLine();

            for (int i = 0; i < 6; i++)
            {
                Crimes[i] = int.Parse(sr.ReadLine());
            }
            sr.Close();              
        }

        /// <summary>
        /// Overwrites the file in the layout that Load reads: two header lines, then the six
        /// counts.
        /// </summary>
        public void Save()
        {
            string path = Path.Combine("scripts", "ArrestWarrant.dat");

            StreamWriter sw;
            try
            {
                sw = new StreamWriter(path);
            }
            catch (IOException e)
            {
                Game.Console.Print(e.Message);
                Game.DisplayText(e.Message);                
                return;
            }
            sw.WriteLine("### IF YOU EDIT THIS FILE, ONLY REPLACE THE VALUES ###");
            sw.WriteLine("Crimes on arrest warrant (num. of 1-star crimes, then 2 stars, etc.):");
            for (int i = 0; i < 6; i++)
            {
                sw.WriteLine(Crimes[i]);
            }
            sw.Close();   
        }
    }
}
