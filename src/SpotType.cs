/*
 * Three kinds of sighting: face, vehicle and weapon.
 */
namespace ArrestWarrant
{
    public enum SpotType
    {
        Face,
        Vehicle,
        Weapon
    }
}
