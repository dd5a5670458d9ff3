/*
 * Callbacks UpdateCommand uses to ask for consent, show download and confirmation forms, report
 * progress and status, and signal cancellation, completion or failure.
 */
using System;
using System.Windows.Forms;

namespace AlriVex
{
    public interface AppContext
    {
        bool RequestUpdate();

        void ShowDownloadForm(Action windowOnCreate);
        void ShowConfirmForm(string appName, Action resolve, Action reject);

        void Start();

        void Stop();

        void CancelUpdate();

        void ReportDownloadProgress(double progressPercentage, long bytesReceived, long totalBytesToReceive);
        void ReportStatus(string status);

        void OnUpdateComplete();

        void OnUpdateFail(string message);
    }
}
