/*
 * Converts stored ActivityLevel rows, which keep state and time as strings, into DTOs with an enum
 * state and a DateTime.
 */
using BeSafePlus.Sensors;

namespace BeSafePlus.Models;

public class ActivityLevelDto
{
    public ActivityLevelDto()
    {
    }

    public SensorEventHandler.UserActivityState ActivityState { get; set; }
    public DateTime Time { get; set; }


    /// <summary>
    /// Fails fast. One row whose level does not parse as the enum, or whose time is not in
    /// yyyy-MM-dd HH:mm:ss, throws InvalidOperationException, and no list is returned. ToList
    /// forces this check here rather than later.
    /// </summary>
    public static List<ActivityLevelDto> ConvertToDtoList(IEnumerable<ActivityLevel> activityLevels)
    {
        return activityLevels.Select(al => new ActivityLevelDto
        {
            ActivityState = Enum.TryParse(al.UserActivityLevel, out SensorEventHandler.UserActivityState state)
                ? state
                : throw new InvalidOperationException($"Invalid UserActivityLevel: {al.UserActivityLevel}"),

            Time = DateTime.TryParseExact(al.Time, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out var parsedTime)
                ? parsedTime
                : throw new InvalidOperationException($"Invalid Time format: {al.Time}")
        }).ToList();
    }
}
