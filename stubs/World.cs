// Stand-in for GTA IV and its .NET ScriptHook: the world's peds, vehicles, objects and blips, as plain state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GTA
{
    /// <summary>
    /// World objects here are plain records in static lists: constructors add them, Delete marks
    /// them gone and removes them from the lists, and queries filter by distance. Nothing moves,
    /// drives or acts unless a script or the host side sets its properties.
    /// </summary>
    public enum Weather { Sunny, Raining, ThunderStorm }
    public enum PedType { CivMale, Cop }
    public enum RelationshipGroup { Civilian, Cop }
    public enum VehicleSeat { Driver = -1, RightFront = 0, LeftRear = 1, RightRear = 2 }
    public enum DoorLock { None, CanBeBrokenInto }
    public enum Bone { RightHand }
    public enum BlipColor { White, Red, Green, Blue, Yellow, BountyHit, BountyTarget }
    public enum BlipDisplay { Hidden, MapOnly, ArrowOnly, ArrowAndMap, ArmorAndBlipOnly }
    public enum BlipIcon { None, Building_PoliceStation }
    [Flags]
    public enum AnimationFlags { None = 0, Unknown06 = 32, Unknown09 = 256 }

    /// <summary>Anything that lives in the world until it is deleted.</summary>
    public abstract class HandleObject
    {
        private bool deleted;

        public bool Exists() { return !deleted; }

        public void Delete()
        {
            deleted = true;
            World.Remove(this);
        }
    }

    public static class World
    {
        public static List<Ped> Peds { get; } = new List<Ped>();
        public static List<Vehicle> Vehicles { get; } = new List<Vehicle>();
        public static List<Blip> Blips { get; } = new List<Blip>();
        public static List<Object> Objects { get; } = new List<Object>();
        /// <summary>Points on the streets; with none, every position is on a street.</summary>
        public static List<Vector3> Streets { get; } = new List<Vector3>();
        public static DateTime CurrentDate { get; set; }
        public static Weather Weather { get; set; }

        internal static void Reset()
        {
            Peds.Clear(); Vehicles.Clear(); Blips.Clear(); Objects.Clear(); Streets.Clear();
            CurrentDate = new DateTime(2008, 4, 29, 12, 0, 0);
            Weather = Weather.Sunny;
        }

        internal static void Remove(HandleObject thing)
        {
            Peds.Remove(thing as Ped);
            Vehicles.Remove(thing as Vehicle);
            Blips.Remove(thing as Blip);
            Objects.Remove(thing as Object);
        }

        public static Ped[] GetPeds(Vector3 position, float range)
        {
            return Peds.Where(p => p.Position.DistanceTo(position) <= range).ToArray();
        }

        public static Vehicle[] GetVehicles(Vector3 position, float range)
        {
            return Vehicles.Where(v => v.Position.DistanceTo(position) <= range).ToArray();
        }

        public static Ped CreatePed(Model model, Vector3 position) { return new Ped(model, position); }

        public static Object CreateObject(Model model, Vector3 position) { return new Object(model, position); }

        public static Vector3 GetNextPositionOnStreet(Vector3 position)
        {
            return Streets.Count == 0 ? position : Streets.OrderBy(s => s.DistanceTo(position)).First();
        }
    }

    public class Model
    {
        public Model(int hash) { Hash = hash; }

        public int Hash { get; private set; }
        public bool isTrain { get; set; }
        public bool isHelicopter { get; set; }
        public bool isBoat { get; set; }
        public Vector3 Dimensions { get; set; }

        /// <summary>The model of each weapon; a weapon without one has no model.</summary>
        public static Dictionary<Weapon, Model> WeaponModels { get; } = new Dictionary<Weapon, Model>();

        public static Model FromString(string name) { return new Model(name.GetHashCode()); }
        public static Model GetWeaponModel(Weapon weapon) { return WeaponModels[weapon]; }
        public Vector3 GetDimensions() { return Dimensions; }

        public static implicit operator Model(int hash) { return new Model(hash); }
        public static implicit operator Model(uint hash) { return new Model(unchecked((int)hash)); }
        public static bool operator ==(Model a, Model b) { return ReferenceEquals(a, b) || !ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.Hash == b.Hash; }
        public static bool operator !=(Model a, Model b) { return !(a == b); }
        public override bool Equals(object obj) { return this == obj as Model; }
        public override int GetHashCode() { return Hash; }
    }

    /// <summary>An interior, by id; 0 is outdoors.</summary>
    public struct Room
    {
        public Room(int id) { Id = id; }
        public int Id { get; private set; }
        public static bool operator ==(Room a, Room b) { return a.Id == b.Id; }
        public static bool operator !=(Room a, Room b) { return a.Id != b.Id; }
        public override bool Equals(object obj) { return obj is Room && (Room)obj == this; }
        public override int GetHashCode() { return Id; }
        public override string ToString() { return "0x" + Id.ToString("X8"); }
    }

    public class AnimationSet
    {
        public AnimationSet(string name) { Name = name; }
        public string Name { get; private set; }
        public override string ToString() { return Name; }
    }

    /// <summary>What a script tells a ped to do is kept; the ped does nothing by itself.</summary>
    public class Tasks
    {
        public string Last { get; private set; }
        public List<string> All { get; } = new List<string>();

        private void Keep(params object[] task)
        {
            Last = string.Join(" ", task);
            All.Add(Last);
        }

        public void ClearAll() { Keep("ClearAll"); }
        public void ClearAllImmediately() { Keep("ClearAllImmediately"); }
        public void TurnTo(Ped ped) { Keep("TurnTo"); }
        public void StandStill(int ms) { Keep("StandStill"); }
        public void WanderAround() { Keep("WanderAround"); }
        /// <summary>
        /// Tasks store only the method name and drop the vehicle, target, speed and traffic
        /// arguments, so a test can see that a task was given but not where or how fast, whereas
        /// the game would carry the task out.
        /// </summary>
        public void CruiseWithVehicle(Vehicle vehicle, float speed, bool obeyTraffic) { Keep("CruiseWithVehicle"); }
        public void DriveTo(Vehicle vehicle, Vector3 target, float speed, bool obeyTraffic, bool allowOffStreet) { Keep("DriveTo"); }
        public void LeaveVehicle(Vehicle vehicle, bool closeDoor) { Keep("LeaveVehicle"); }
        public void UseMobilePhone() { Keep("UseMobilePhone"); }
        public void PutAwayMobilePhone() { Keep("PutAwayMobilePhone"); }
        public void PlayAnimation(AnimationSet set, string name, float speed) { Keep("PlayAnimation", set, name); }
        /// <summary>
        /// Speed and flags are ignored, and only the set and animation name are recorded, while the
        /// game plays the animation with them.
        /// </summary>
        public void PlayAnimation(AnimationSet set, string name, float speed, AnimationFlags flags) { Keep("PlayAnimation", set, name); }
    }

    public class Ped : HandleObject
    {
        public Ped(Model model, Vector3 position)
        {
            Model = model;
            Position = position;
            Health = 200;
            Weapons = new WeaponCollection();
            Task = new Tasks();
            World.Peds.Add(this);
        }

        public Model Model { get; private set; }
        public Vector3 Position { get; set; }
        public float Heading { get; set; }
        public Vector3 Velocity { get; set; }
        public int Health { get; set; }
        public bool isDead { get { return Health <= 0; } }
        public bool isAliveAndWell { get { return Health > 0; } }
        public bool isRagdoll { get; set; }
        public bool isGettingUp { get; set; }
        public bool isInAir { get; set; }
        public float HeightAboveGround { get; set; }
        public bool isGettingIntoAVehicle { get; set; }
        public bool isRequiredForMission { get; set; }
        public bool BlockPermanentEvents { get; set; }
        public bool FreezePosition { get; set; }
        public PedType PedType { get; set; }
        public RelationshipGroup RelationshipGroup { get; set; }
        public Room CurrentRoom { get; set; }
        public WeaponCollection Weapons { get; private set; }
        public Tasks Task { get; private set; }
        /// <summary>The vehicle the ped sits in or is getting into; null on foot.</summary>
        public Vehicle CurrentVehicle { get; set; }
        public List<string> Speech { get; } = new List<string>();

        /// <summary>The host side seats the ped (null: on foot).</summary>
        public void SetVehicle(Vehicle vehicle, VehicleSeat seat = VehicleSeat.Driver)
        {
            if (CurrentVehicle != null)
            {
                foreach (var taken in CurrentVehicle.Seats.Where(s => s.Value == this).ToList()) CurrentVehicle.Seats.Remove(taken.Key);
            }
            CurrentVehicle = vehicle;
            if (vehicle == null) return;
            vehicle.Seats[seat] = this;
            if (Game.LocalPlayer != null && Game.LocalPlayer.Character == this) Game.LocalPlayer.LastVehicle = vehicle;
        }

        public bool isInVehicle() { return CurrentVehicle != null; }
        public bool isSittingInVehicle() { return CurrentVehicle != null && !isGettingIntoAVehicle; }

        public Vector3 GetOffsetPosition(Vector3 offset) { return Position + Helper.Turn(offset, Heading); }

        public void SayAmbientSpeech(string phrase) { Speech.Add(phrase); }
        /// <summary>
        /// This has an empty body, so the phrases already kept in Speech stay there, while the game
        /// stops the ped's current speech.
        /// </summary>
        public void CancelAmbientSpeech() { }
        /// <summary>
        /// All three pathfinding choices are ignored here, whereas the game applies them to the
        /// ped's route finding.
        /// </summary>
        public void SetPathfinding(bool useLadders, bool dropFromHeight, bool climbOverObjects) { }
        public void NoLongerNeeded() { isRequiredForMission = false; }
    }

    public class Vehicle : HandleObject
    {
        internal readonly Dictionary<VehicleSeat, Ped> Seats = new Dictionary<VehicleSeat, Ped>();

        public Vehicle(Model model, Vector3 position)
        {
            Model = model;
            Position = position;
            Health = 1000;
            EngineHealth = 1000;
            PassengerSeats = 3;
            World.Vehicles.Add(this);
        }

        public Model Model { get; private set; }
        public string Name { get; set; }
        public Vector3 Position { get; set; }
        public float Heading { get; set; }
        public float Speed { get; set; }
        public int Health { get; set; }
        public float EngineHealth { get; set; }
        public bool EngineRunning { get; set; }
        public bool SirenActive { get; set; }
        public DoorLock DoorLock { get; set; }
        public int PassengerSeats { get; set; }

        public Vector3 GetOffsetPosition(Vector3 offset) { return Position + Helper.Turn(offset, Heading); }

        public Ped GetPedOnSeat(VehicleSeat seat)
        {
            Ped ped;
            return Seats.TryGetValue(seat, out ped) ? ped : null;
        }
    }

    public class Group
    {
        private readonly List<Ped> members = new List<Ped>();
        public bool isMember(Ped ped) { return members.Contains(ped); }
    }

    public class Player
    {
        public Player(Ped character)
        {
            Character = character;
            CanControlCharacter = true;
            Group = new Group();
        }

        public Ped Character { get; private set; }
        public int WantedLevel { get; set; }
        public int Money { get; set; }
        public bool CanControlCharacter { get; set; }
        public Vehicle LastVehicle { get; set; }
        public Group Group { get; private set; }
    }

    public class Blip : HandleObject
    {
        private readonly Ped ped;
        private readonly Vector3 position;

        private Blip(Ped ped, Vector3 position)
        {
            this.ped = ped;
            this.position = position;
            Display = BlipDisplay.ArrowAndMap;
            Scale = 1;
            World.Blips.Add(this);
        }

        public static Blip AddBlip(Ped ped) { return new Blip(ped, Vector3.Zero); }
        public static Blip AddBlip(Vector3 position) { return new Blip(null, position); }

        public Vector3 Position { get { return ped != null ? ped.Position : position; } }
        public Ped Ped { get { return ped; } }
        public BlipColor Color { get; set; }
        public BlipDisplay Display { get; set; }
        public BlipIcon Icon { get; set; }
        public string Name { get; set; }
        public float Scale { get; set; }
    }

    public class Object : HandleObject
    {
        /// <summary>
        /// The model and position are ignored, so an object keeps neither.
        /// </summary>
        public Object(Model model, Vector3 position) { World.Objects.Add(this); }

        public Ped AttachedTo { get; private set; }

        /// <summary>
        /// The bone and both offsets are ignored, and only the ped is kept.
        /// </summary>
        public void AttachToPed(Ped ped, Bone bone, Vector3 positionOffset, Vector3 rotationOffset) { AttachedTo = ped; }
    }
}
