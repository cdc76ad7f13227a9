/*
 * Holds one user's daily report: shares and hours for each activity state, step totals with
 * brisk-walking figures and hourly buckets, and the error messages collected for that day.
 */
namespace BeSafePlus.Models.Domain;

public class RedCapEntry
{
    public long UserId { get; set; }
    /// <summary>
    /// Starts as an empty list, so callers can add errors without a null check.
    /// </summary>
    public List<string> Errors { get; set; } = new List<string>();

    public ActivityReport? ActivityReport { get; set; }
    public Steps? Steps { get; set; }

    public DateTime ReportDate { get; set; }
}

public class ActivityReport
{
    public double ActivePercentage { get; set; }
    public double PhoneInUsePercentage { get; set; }
    public double StationaryPercentage { get; set; }

    public double ActiveHours { get; set; }
    public double PhoneInUseHours { get; set; }
    public double StationaryHours { get; set; }
    public int TotalEntries { get; set; }
}

public class Steps
{
    public int TotalSteps { get; set; }
    public BriskWalking? BriskWalking { get; set; }
    /// <summary>
    /// Starts empty, so a report with no hourly data serializes as an empty list.
    /// </summary>
    public List<HourlySteps> HourlySteps { get; set; } = [];
}

public class BriskWalking
{
    public int TotalBriskSteps { get; set; }
    public double TotalBriskMinutes { get; set; }
    public int NoBriskWalks { get; set; }
}
