/*
 * Labels for what an officer is doing, from idle or patrolling through investigating,
 * interrogating and ticketing.
 */
namespace ArrestWarrant
{
    public enum CopActivity
    {
        None,
        Strolling,
        Driving,
        Passenger,
        WaitingForPassenger,
        Busy,
        Investigating,
        Interrogating,
        WatchingInterrogation,
        Ticketing
    }
}
