/*
 * Callback types for sending a bug report: one for the outcome with error text, one for progress.
 */
namespace SRDebugger.Services
{
    public delegate void BugReportCompleteCallback(bool didSucceed, string errorMessage);
    public delegate void BugReportProgressCallback(float progress);
}
