/*
 * Contract for writing a report and sending it in one awaited call.
 */
namespace BeSafePlus.Services.Interfaces
{
    public interface IReportService
    {
        Task WriteAndSendReport();
    }
}
