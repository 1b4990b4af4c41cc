/*
 * Labels for the player's current action, such as carjacking, being pulled over or surrendering.
 */
namespace ArrestWarrant
{
    public enum PlayerActivity
    {
        None,
        Carjacking,
        Hotwiring,
        Respraying,
        PulledOver,
        BeingTicketed,
        Bribing,
        Surrendering
    }
}
