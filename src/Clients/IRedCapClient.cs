/*
 * Contract for posting a day's activity report to REDCap and running a once-only test post.
 */
using BeSafePlus.Models.Domain;

namespace BeSafePlus.Clients;

public interface IRedCapClient
{
    Task PostReport(long userId, string userAltId, DateTime reportDay, ActivityReport activityReport, Steps steps, List<string>? errors = null);
    Task PerformTestReport();
    void ResetTestFlag();
}
