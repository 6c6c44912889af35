/*
 * Names the two kinds of cleaning, light and heavy.
 */
namespace StatusMonitor
{
    public enum CleaningType
    {
        LIGHT,
        HEAVY,
    }
}
