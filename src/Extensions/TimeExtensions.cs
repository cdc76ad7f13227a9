/*
 * Computes how long remains from the current local time until the next midnight.
 */
namespace BeSafePlus.Extensions;

public static class TimeExtensions
{
    public static TimeSpan GetTimeUntilMidnight()
    {
        DateTime now = DateTime.Now;
        var tomorrow_midnight = now.Date.AddDays(1);
        // Just after midnight this is close to 24 hours, never zero or negative.
        return tomorrow_midnight - now;
    }
}
