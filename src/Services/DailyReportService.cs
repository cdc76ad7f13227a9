/*
 * Builds an activity and step report for the previous calendar day from stored activity-state
 * records and posts it to a REDCap server. Each record's state is credited with the time until the
 * next record, and the last record with the time until midnight. The totals are checked against a
 * 24-hour day, then turned into rounded hours and percentages. After posting, stored records are
 * cleared and the last reported one plus today's are saved back.
 */
using BeSafePlus.Database;
using BeSafePlus.Models;
using BeSafePlus.Models.Domain;
using BeSafePlus.Sensors;
using BeSafePlus.Services.Interfaces;
using BeSafePlus.TestingTools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Math = System.Math;

namespace BeSafePlus.Services
{
    using Clients;

    public class DailyReportService : IReportService
    {
        private readonly ILocalDatabase _localDatabase;
        private readonly IRedCapClient _redcapClient;

        /// <summary>
        /// The reported window runs from yesterday's midnight to today's midnight; both ends are
        /// set again at the start of each report.
        /// </summary>
        private DateTime EndOfDay = DateTime.Today;
        private DateTime StartOfDay = DateTime.Today.AddDays(-1);

        private double _activeHours;
        private double _stationaryHours;
        private double _phoneInUseHours;

        /// <summary>
        /// Warning texts gathered by ValidateHourCalculations and posted with the report.
        /// </summary>
        private List<string> Errors;

        public DailyReportService(ILocalDatabase localDatabase, IRedCapClient redCapClient)
        {
            _localDatabase = localDatabase;
            _redcapClient = redCapClient;
        }
        
        // Get the activity levels from the local database, calculate time for each activity level,
        // get the step count and post the report to the REDCap server.
        public async Task WriteAndSendReport()
        {
            try
            {
                // Resetting the window and counters here keeps a second call on the same instance
                // from adding onto the previous report's hours.
                EndOfDay = DateTime.Today;
                StartOfDay = DateTime.Today.AddDays(-1);
                _activeHours = 0;
                _stationaryHours = 0;
                _phoneInUseHours = 0;
                Errors = new();

                // Records are sorted by time, and only those dated before today are reported; the
                // full list is kept so today's records can be restored after the flush.
                var activityLevelsInfo = await _localDatabase.GetTodaysActivity();
                var activityLevels = activityLevelsInfo
                    .OrderBy(a => a.Time)
                    .ToList();

                // Filter out recordings from today.
                var activityDtos = ActivityLevelDto.ConvertToDtoList(activityLevels)
                    .Where(dto => dto.Time.Date != DateTime.Now.Date)
                    .OrderBy(dto => dto.Time)
                    .ToList();

                // Get step count and user info
                var stepCountEntity = await _localDatabase.GetStepCountByDate(DateTime.Now.AddDays(-1));
                // Null when no step row exists for yesterday, which is then reported as 0 steps.
                var steps = stepCountEntity?.Steps;

                var user = await _localDatabase.GetUser();
                var id = user?.Id;
                var userAltId = user?.AltId;

                // Fewer than three records, or fewer than two from before today, yields no report
                // and leaves the stored records untouched for the next run.
                if (activityLevels != null && activityLevels.Count >= 3 && activityDtos.Count >= 2)
                {
                    // Process consecutive activity levels to accumulate time of each state
                    var prev = activityDtos.First();
                    var curr = activityDtos.Skip(1).First();

                    var prevState = prev.ActivityState;
                    // A record from before the window, such as the one carried forward by the
                    // previous run, counts only from StartOfDay. For example, prev at 22:00 two
                    // days ago and curr at 03:00 yesterday credit prev's state with 3 hours, not
                    // 5.
                    if (prev.Time < this.StartOfDay)
                    {
                        var startOfDayDiff = (curr.Time - this.StartOfDay).TotalHours;
                        this.AddHours(prevState, startOfDayDiff);
                    }
                    else
                    {
                        this.AddHours(prevState, (curr.Time - prev.Time).TotalHours);
                    }
                    var previous = curr;

                    // Each record's state gets the time up to the next record: records at 08:00
                    // Active and 09:30 Stationary add 1.5 hours to active time.
                    foreach (var current in activityDtos.Skip(2))
                    {
                        this.AddHours(previous.ActivityState, (current.Time - previous.Time).TotalHours);
                        previous = current;
                    }

                    // Accumulate time from the last record up to end of day, whatever the number
                    // of records
                    this.AddHoursRelativeToEndOfDay(previous);

                    // Validate totals
                    var totalHours = _activeHours + _stationaryHours + _phoneInUseHours;

                    // Only adds warnings; the report is still built and sent when the total is
                    // off.
                    ValidateHourCalculations(totalHours);

                    // Calculate percentages
                    var activePercentage = (_activeHours / totalHours) * 100;
                    // Percentages are of the recorded total, not of 24 hours, so 6 active hours
                    // out of 20 recorded gives 30%.
                    var stationaryPercentage = (_stationaryHours / totalHours) * 100;
                    var phoneInUsePercentage = (_phoneInUseHours / totalHours) * 100;

                    // Values are rounded to one decimal, so the rounded percentages need not add
                    // up to exactly 100.
                    var activityReport = new ActivityReport
                    {
                        ActiveHours = Math.Round(_activeHours, 1),
                        PhoneInUseHours = Math.Round(_phoneInUseHours, 1),
                        StationaryHours = Math.Round(_stationaryHours, 1),
                        ActivePercentage = Math.Round(activePercentage, 1),
                        PhoneInUsePercentage = Math.Round(phoneInUsePercentage, 1),
                        StationaryPercentage = Math.Round(stationaryPercentage, 1),
                        TotalEntries = activityDtos.Count
                    };

                    var stepsReport = new Steps
                    {
                        TotalSteps = steps ?? 0
                    };


                    // Write to REDCap with time range context
                    await _redcapClient.PostReport(
                        id ?? 0,
                        userAltId ?? string.Empty,
                        this.StartOfDay,
                        activityReport,
                        stepsReport,
                        Errors);

                    // Clear the activity records, keeping the last reported one and those from today
                    await _localDatabase.FlushActivityLevel();
                    // Saving the last reported record back gives the next run a starting state.
                    // Its time lies before the next window, so the next run counts it from its
                    // StartOfDay.
                    var finalRecord = activityDtos.Last();
                    await _localDatabase.SaveActivityLevel(finalRecord.ActivityState, finalRecord.Time);
                    // Today's records were left out of the report and wiped by the flush, so they
                    // are saved again for tomorrow's run.
                    foreach (var todays in ActivityLevelDto.ConvertToDtoList(activityLevels).Where(dto => dto.Time.Date == DateTime.Now.Date))
                        await _localDatabase.SaveActivityLevel(todays.ActivityState, todays.Time);
                }
                else
                {
                    Console.WriteLine("Nothing to report");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Report generation failed: {ex.Message}");
                // Rethrowing passes the failure on to the caller, which the report worker turns
                // into a retry.
                throw;
            }
        }

        private void ValidateHourCalculations(double total)
        {
            // Totals within 0.2 hours of 24 pass without warnings; a total above 24.2 adds one
            // warning.
            if (total > 24.2)
            {
                Errors?.Add($"Fejl i udregning - total hours: {total}.");
            }

            // A total below 23.8 hours adds two warnings.
            if (total < 23.8)
            {
                Errors?.Add($"Totale antal registrerede timer for denne dag var under 24, appen kan have været inaktiv i løbet af dagen");
                Errors?.Add($"Aktivitetsprocenter er beregnet ud fra de registrerede timer");
            }
        }

        /// <summary>
        /// A state outside the three cases is ignored, so its time is left out of every total.
        /// </summary>
        private void AddHours(SensorEventHandler.UserActivityState userActivityState, double time)
        {
            switch (userActivityState)
            {
                case SensorEventHandler.UserActivityState.Active:
                    _activeHours += time;
                    break;
                case SensorEventHandler.UserActivityState.Stationary:
                    _stationaryHours += time;
                    break;
                case SensorEventHandler.UserActivityState.PhoneInUse:
                    _phoneInUseHours += time;
                    break;
            }
        }

        private void AddHoursRelativeToEndOfDay(ActivityLevelDto activityLevel)
        {
            var difference = (this.EndOfDay - activityLevel.Time).TotalHours;
            // A record timed after EndOfDay adds nothing rather than subtracting time; a last
            // record at 21:30 yesterday adds 2.5 hours.
            if (difference < 0) { difference = 0; }

            AddHours(activityLevel.ActivityState, difference);
        }

    }
}
