/*
 * Runs a printer SDK task on a BackgroundWorker while keeping the calling thread's message loop
 * alive until it finishes. CreateAndRunWorker records the handler and argument in static fields,
 * resets the cancel flag, starts the worker and blocks until DoWork returns. The DoWork handlers
 * report through Session.iBackgroundWorkResult.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace StatusMonitor
{
    class BackgroundWorkerFunctions
    {
        static public BackgroundWorker bw;
        static public DoWorkEventHandler hLastThreadFunction;
        static public object oLastArg;
        static public bool bCancelRequested;

        static public bool CreateAndRunWorker(DoWorkEventHandler hDoWork, object arg)
        {
            // These replace whatever an earlier call stored.
            hLastThreadFunction = hDoWork;
            oLastArg = arg;
            bCancelRequested = false;

            bw = new BackgroundWorker();
            bw.WorkerSupportsCancellation = false;
            bw.DoWork += hDoWork;
            bw.RunWorkerAsync(arg);

            // Pumping messages makes the call block while the UI keeps responding; it returns true
            // whatever the work's result.
            while (bw.IsBusy)
            {
                Application.DoEvents();
            }
            return true;
        }

        /// <summary>
        /// This only sets the flag, which each CreateAndRunWorker call resets to false.
        /// </summary>
        static public void CancelRetry(object obj, FormClosedEventArgs args)
        {
            // Dialog was closed.
            bCancelRequested = true;
        }

        // Methods to be run in background worker's DoWork event handler
        static public void bw_StartCleaning(object sender, DoWorkEventArgs e)
        {
            int iOkToClean;

            // The flag stays set for the check and the script, and is cleared on every path.
            Session.bCleaningActive = true;
            iOkToClean = 0;
            Session.iBackgroundWorkResult = Session.chcQL800SDK.IsOKToClean(ref iOkToClean);
            // The script runs only on SDK success with 1 reported; success with 0 shows the
            // unable-to-start message.
            if (Session.iBackgroundWorkResult == QL_800SDK.QL_800SDKClass.ERROR_SUCCESS && iOkToClean == 1)
            {
                // e.Argument must be a MaintenanceScript passed to CreateAndRunWorker, or the cast
                // throws.
                Session.iBackgroundWorkResult = Session.chcQL800SDK.RunMaintenanceScript((QL_800SDK.MaintenanceScript)e.Argument);
                if (Session.iBackgroundWorkResult != QL_800SDK.QL_800SDKClass.ERROR_SUCCESS)
                {
                    MessageBox.Show(StatusMonitorRes.IDS_ERROR_CLEANING + "\n" + StatusMonitorRes.IDS_ERROR_CODE + " " + Session.iBackgroundWorkResult.ToString("X"),
                        StatusMonitorRes.IDS_STATUS_MONITOR_TITLE,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                }
            }
            else
            {
                MessageBox.Show(
                    StatusMonitorRes.IDS_ERROR_UNABLE_START_CLEANING,
                    StatusMonitorRes.IDS_STATUS_MONITOR_TITLE,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
            Session.bCleaningActive = false;
        }

        static public void bw_CancelJob_or_ClearPaperPathError(object sender, DoWorkEventArgs e)
        {
            Session.iBackgroundWorkResult = Session.chcQL800SDK.CancelPrintJob();
            // This overwrites CancelPrintJob's result, so only this call's code remains.
            Session.iBackgroundWorkResult = Session.chcQL800SDK.ClearPaperPathError();
        }
    }
}
