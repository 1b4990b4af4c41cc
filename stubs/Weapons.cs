// Stand-in for GTA IV and its .NET ScriptHook: the weapons a ped carries.
using System.Collections.Generic;
using System.Linq;

namespace GTA
{
    public enum Weapon
    {
        Unarmed, Melee_BaseballBat, Melee_Knife, Thrown_Grenade, Handgun_Glock, Handgun_DesertEagle, Shotgun_Basic, Rifle_AK47,
        Misc_Object, Parachute
    }

    public enum WeaponSlot { Unarmed, Melee, Handgun, Shotgun, SMG, Rifle, Sniper, Heavy, Thrown, Special }

    /// <summary>One weapon of a ped's: it converts to its <see cref="GTA.Weapon"/>.</summary>
    public class PedWeapon
    {
        private readonly WeaponCollection owner;

        internal PedWeapon(WeaponCollection owner, Weapon type)
        {
            this.owner = owner;
            Type = type;
        }

        internal Weapon Type { get; private set; }
        public bool isPresent { get { return Ammo > 0; } }

        public int Ammo
        {
            get { int ammo; return owner.Ammo.TryGetValue(Type, out ammo) ? ammo : 0; }
            set { owner.Ammo[Type] = value; }
        }

        public void Select() { owner.CurrentType = Type; }

        public static implicit operator Weapon(PedWeapon weapon) { return weapon.Type; }
        public static bool operator ==(PedWeapon a, PedWeapon b) { return (Weapon)a == (Weapon)b; }
        public static bool operator !=(PedWeapon a, PedWeapon b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is PedWeapon && this == (PedWeapon)obj; }
        public override int GetHashCode() { return (int)Type; }
    }

    public class WeaponCollection
    {
        internal readonly Dictionary<Weapon, int> Ammo = new Dictionary<Weapon, int>();
        internal Weapon CurrentType;

        private static WeaponSlot SlotOf(Weapon weapon)
        {
            switch (weapon)
            {
                case Weapon.Melee_BaseballBat: case Weapon.Melee_Knife: return WeaponSlot.Melee;
                case Weapon.Thrown_Grenade: return WeaponSlot.Thrown;
                case Weapon.Handgun_Glock: case Weapon.Handgun_DesertEagle: return WeaponSlot.Handgun;
                case Weapon.Shotgun_Basic: return WeaponSlot.Shotgun;
                case Weapon.Rifle_AK47: return WeaponSlot.Rifle;
                case Weapon.Unarmed: return WeaponSlot.Unarmed;
                default: return WeaponSlot.Special;
            }
        }

        public PedWeapon this[Weapon weapon] { get { return new PedWeapon(this, weapon); } }

        public PedWeapon Current { get { return this[CurrentType]; } }
        public PedWeapon Unarmed { get { return this[Weapon.Unarmed]; } }
        public PedWeapon DesertEagle { get { return this[Weapon.Handgun_DesertEagle]; } }
        public PedWeapon AnyMelee { get { return inSlot(WeaponSlot.Melee); } }
        public PedWeapon AnyThrown { get { return inSlot(WeaponSlot.Thrown); } }

        /// <summary>The weapon carried in that slot; Unarmed, not present, when the slot is empty.</summary>
        public PedWeapon inSlot(WeaponSlot slot)
        {
            return this[Ammo.Where(a => a.Value > 0 && SlotOf(a.Key) == slot).Select(a => a.Key).FirstOrDefault()];
        }

        public void RemoveAll()
        {
            Ammo.Clear();
            CurrentType = Weapon.Unarmed;
        }
    }
}
