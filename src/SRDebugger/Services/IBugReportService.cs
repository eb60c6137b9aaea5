/*
 * Sends a bug report and reports the outcome through one callback; progress goes to an optional
 * second callback.
 */
using SRF.Service;
using UnityEngine;

namespace SRDebugger.Services
{
    public interface IBugReportService
    {
        void SendBugReport(BugReport report, BugReportCompleteCallback completeHandler, BugReportProgressCallback progressCallback = null);
    }
}
