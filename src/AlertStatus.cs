/*
 * Three states for an alert value: steady, rising or draining.
 */
namespace ArrestWarrant
{
    public enum AlertStatus
    {
        Steady,
        Rising,
        Draining
    }
}
