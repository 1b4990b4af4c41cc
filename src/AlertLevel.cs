/*
 * Integer alert thresholds, from NONE at 0 up to FULL at 100.
 */
namespace ArrestWarrant
{
    public struct AlertLevel
    {
        public const int FULL = 100;
        public const int RED = 75;
        public const int YELLOW = 30;
        public const int NONE = 0;
    }
}
