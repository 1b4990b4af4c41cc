/*
 * Traffic offences, from running a light or driving off-road to speeding and car damage.
 */
namespace ArrestWarrant
{
    public enum TrafficCrime
    {
        RanLight,
        OffRoad,
        WrongWay,
        HitPed,
        HitCar,
        HitWall,
        HitObject,
        Speeding,
        CarDamage
    }
}
