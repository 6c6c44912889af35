/*
 * Polls a printer through the QL_800SDK wrapper in a loop until a stop is requested or the user
 * gives up after repeated connection failures. Each cycle creates the SDK object if needed, reads
 * the status list, then ink levels, idle state, waste container use, printing and paused state,
 * job counts and printed distance, skipping the remaining queries once one fails or a stop is
 * requested. Results are written to shared Session fields and pushed to StatusMonitorForm through
 * its delegates via Invoke. Failures feed a retry counter, and using it up closes the port and
 * asks the user whether to retry or end polling and close the form.
 */
using System;
using System.Collections.Generic;
using QL_800SDK;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

namespace StatusMonitor
{
    /// <summary>
    /// Runs one polling session on whatever thread calls DoWork, and another thread ends it through
    /// RequestStop. Every result reaches the form through Control.Invoke, which runs the delegate
    /// on the form's thread and waits for it to return.
    /// </summary>
    class PrinterPollingWorker
    {
        /// <summary>
        /// Return codes that SDK calls are compared against: uiSuccess lets a cycle go on,
        /// uiErrorPrinterOffline starts the long wait for the printer, and the two small values are
        /// matched against GetErrorCodeActual's result to report the printer as in use.
        /// </summary>
        private const UInt32 uiSuccess = 0x20010000;
        private const UInt32 uiErrorPrinterOffline = 0x20013004;
        private const UInt32 uiErrorConnected = 2;
        private const UInt32 uiErrorSystemError = 7;

        /// <summary>
        /// Values of Status.iStatusType: a Description entry carries the overall status text,
        /// Warning entries go to the warning list, and Error, Replace and Fatal entries can mark a
        /// system error that keeps the printer from being reported idle.
        /// </summary>
        private const UInt32 uiStatusTypeDescription = 0;
        private const UInt32 uiStatusTypeWarning = 1;
        private const UInt32 uiStatusTypeError = 2;
        private const UInt32 uiStatusTypeReplace = 3;
        private const UInt32 uiStatusTypeFatal = 4;

        /// <summary>
        /// A Description entry with status code 12 puts the worker into printer-error mode. The
        /// mask keeps the low 16 bits of a status code, so 0x00030000 counts as no system error
        /// while 0x00030005 does.
        /// </summary>
        private const UInt32 uiStatusCodePrinterError = 12;
        private const UInt32 uiStatusMaskCode = 0xFFFF;

        /// <summary>
        /// Ink type passed to GetUsePercentage to read the waste container level into
        /// Session.iWasteInkContainerLevel.
        /// </summary>
        private const int iInkTypeWaste = 27;

        /// <summary>
        /// Form that receives each status and failure report; it is only touched through Invoke.
        /// </summary>
        StatusMonitorForm m_frmMainForm;
        /// <summary>
        /// Written by RequestStop and by the worker itself. It is volatile so the loop sees a stop
        /// set from another thread, and it is checked before each SDK call so a stop takes effect
        /// between calls.
        /// </summary>
        public volatile bool m_StopRequested;
        /// <summary>
        /// Static, so it outlives a single worker. The sentinel NOVERSION means the firmware
        /// version has not been read yet, and it is fetched on the first cycle that gets job
        /// information; versions 1.0 and 1.1 skip the printed-distance query.
        /// </summary>
        static string sPrinterFirmwareVersion = "NOVERSION";

        public PrinterPollingWorker(StatusMonitorForm frmMainForm)
        {
            m_frmMainForm = frmMainForm;
            m_StopRequested = false;
        }

        /// <summary>
        /// Only sets the flag; the loop notices it at its next check, closes the port and sets
        /// Session.bDoWorkCompleted.
        /// </summary>
        public void RequestStop()
        {
            m_StopRequested = true;
        }

        public void DoWork()
        {
            // Cleared at start and set true when the loop ends by a stop, by the user choosing to
            // stop, or by an exception.
            Session.bDoWorkCompleted = false;

            // Retry budget: each failed cycle that is neither an in-use nor an offline result
            // costs one retry, a fully successful cycle restores three, and reaching zero triggers
            // the connect-error prompt. Example: three failing cycles in a row take the counter 3,
            // 2, 1, 0.
            const int iNormalNumberOfRetries = 3;
            int iNumberOfRetriesLeft = iNormalNumberOfRetries;
            int iPrinting = 0;
            int iPaused = 0;

            UInt32 uiErrorCode = uiSuccess;
            Boolean bSdkInitialized = false;
            Boolean bPrinterIdle = false;
            Boolean bPrinterError = false;
            Boolean bPrinterReportsIdle = false;
            Boolean bSystemError = false;

            String sErrorDescription = "";

            // These lists and jobInformation are created once and reused, being cleared or reset
            // to -1 each cycle before they are handed to the form again.
            List<String> listWarningDescriptions = new List<String>();
            List<String> listErrorDescriptions = new List<String>();
            Session.listPrinterStatus = new List<Status>();
            JobInformation jobInformation = new JobInformation();

            // Sets this thread's culture from Session.eLanguage so resource strings looked up
            // here, such as those in the retry prompt, match the chosen language.
            ReloadResourceManager(Session.eLanguage);

            try
            {
                while (!m_StopRequested)
                {
                    Session.bPollingActive = true;

                    // The SDK object is created only while not initialized, which is at start and
                    // after a port close; its constructor reports success through uiErrorCode.
                    if (bSdkInitialized == false && !m_StopRequested)
                    {
                        // Connect to the printer
                        Session.chcQL800SDK = new QL_800SDKClass(Session.printer.Name, ref uiErrorCode);
                    }

                    // Proceeds when the SDK object was already working or was just created
                    // successfully; otherwise the else branch spends a retry.
                    if ((bSdkInitialized || uiErrorCode == uiSuccess) && !m_StopRequested)
                    {
                        bSdkInitialized = true;

                        // Fills Session.listPrinterStatus with entries whose texts are in
                        // Session.eLanguage; the later steps of the cycle read this list.
                        uiErrorCode = Session.chcQL800SDK.GetStatus((UInt32)Session.eLanguage, ref Session.listPrinterStatus);

                        if (uiErrorCode == uiSuccess && !m_StopRequested)
                        {
                            // Reset each cycle so a system error only blocks the idle state while
                            // the printer still reports it.
                            bSystemError = false;

                            foreach (Status status in Session.listPrinterStatus)
                            {
                                if (status.iStatusType == uiStatusTypeDescription)
                                {
                                    // Printer-error mode: warnings, errors, job fields and ink
                                    // levels are blanked and sent to the form at once, and
                                    // bPrinterError skips the remaining queries this cycle. If
                                    // several Description entries exist, the last one decides
                                    // bPrinterError.
                                    if (status.iStatusCode == uiStatusCodePrinterError)
                                    {
                                        bPrinterError = true;
                                        sErrorDescription = status.sErrorDescription;

                                        listWarningDescriptions.Clear();
                                        listErrorDescriptions.Clear();

                                        bPrinterIdle = false;
                                        jobInformation.iLength = -1;
                                        jobInformation.iPrinted = -1;
                                        jobInformation.iSpeed = -1;
                                        jobInformation.iTotal = -1;
                                        jobInformation.iWidth = -1;
                                        jobInformation.iLastTotal = -1;
                                        jobInformation.iTotalPrintedDistanceInches = -1;

                                        Session.iWasteInkContainerLevel = 0;
                                        Session.structInkStatus.ikBlack.iPercentRemaining = 0;
                                        Session.structInkStatus.ikCyan.iPercentRemaining = 0;
                                        Session.structInkStatus.ikMagenta.iPercentRemaining = 0;
                                        Session.structInkStatus.ikYellow.iPercentRemaining = 0;

                                        m_frmMainForm.Invoke(m_frmMainForm.m_printerStatusDelegate, bPrinterIdle, jobInformation, sErrorDescription, listWarningDescriptions, listErrorDescriptions);
                                    }
                                    else
                                    {
                                        bPrinterError = false;
                                    }
                                }
                                else if (status.iStatusType == uiStatusTypeError || 
                                    status.iStatusType == uiStatusTypeReplace ||
                                    status.iStatusType == uiStatusTypeFatal)
                                {
                                    if ((status.iStatusCode & uiStatusMaskCode) != 0)
                                    {
                                        bSystemError = true;
                                    }
                                }
                            }
                        }

                        // Poll for status even while printing to catch switching printer on/off while a job is printing.
                        if (uiErrorCode == uiSuccess && !m_StopRequested && !bPrinterError)
                        {
                            // Runs only outside printer-error mode, and each following query runs
                            // only if the one before it succeeded.
                            uiErrorCode = Session.chcQL800SDK.GetAdjustedInkLevels(ref Session.structInkStatus);

                            if (uiErrorCode == uiSuccess && !m_StopRequested)
                            {
                                uiErrorCode = Session.chcQL800SDK.IsPrinterIdle(ref bPrinterReportsIdle);

                                if (uiErrorCode == uiSuccess && !m_StopRequested)
                                {
                                    uiErrorCode = Session.chcQL800SDK.GetUsePercentage(iInkTypeWaste, ref Session.iWasteInkContainerLevel);

                                    // SanityCheck the value returned from the SDK.  Sometimes a negative value is returned.
                                    PrinterPollingWorker.SanityCheckUsePercentage(ref Session.iWasteInkContainerLevel);

                                    if (uiErrorCode == uiSuccess && !m_StopRequested)
                                    {
                                        uiErrorCode = Session.chcQL800SDK.IsPrinterPrinting(ref iPrinting);

                                        // Job fields are reset before each query so any field the
                                        // following calls leave unset reaches the form as -1.
                                        jobInformation.iLength = -1;
                                        jobInformation.iPrinted = -1;
                                        jobInformation.iSpeed = -1;
                                        jobInformation.iTotal = -1;
                                        jobInformation.iWidth = -1;
                                        jobInformation.iLastTotal = -1;
                                        jobInformation.iTotalPrintedDistanceInches = -1;

                                        // While printing, the current job is read. Otherwise a
                                        // paused printer still has its current job read and an
                                        // idle one reports the last job count, and both paths then
                                        // read the printed distance.
                                        if (uiErrorCode == uiSuccess && Convert.ToBoolean(iPrinting) && !m_StopRequested)
                                        {
                                            uiErrorCode = Session.chcQL800SDK.GetJobInformation(ref jobInformation);

                                            if (uiErrorCode == uiSuccess && !m_StopRequested)
                                            {
                                                // The firmware read's result goes to
                                                // Session.iBackgroundWorkResult, not uiErrorCode, so
                                                // a failed read does not fail the cycle.
                                                if (String.Equals(sPrinterFirmwareVersion, "NOVERSION", StringComparison.Ordinal))
                                                {
                                                    Session.iBackgroundWorkResult = Session.chcQL800SDK.GetFirmwareVersionPIC(ref sPrinterFirmwareVersion);
                                                }

                                                // The printed distance is queried for any version
                                                // except exactly 1.0 or 1.1, including NOVERSION;
                                                // for those two versions it is set to -1.
                                                if (!(String.Equals(sPrinterFirmwareVersion, "1.0", StringComparison.Ordinal) ||
                                                    String.Equals(sPrinterFirmwareVersion, "1.1", StringComparison.Ordinal)))
                                                {
                                                    uiErrorCode = Session.chcQL800SDK.GetLinearInchesPrinted(ref jobInformation);
                                                }
                                                else
                                                {
                                                    jobInformation.iTotalPrintedDistanceInches = -1;
                                                }
                                            }
                                        }
                                        else if (uiErrorCode == uiSuccess && !Convert.ToBoolean(iPrinting) && !m_StopRequested)
                                        {
                                            uiErrorCode = Session.chcQL800SDK.IsPrinterPaused(ref iPaused);

                                            if (uiErrorCode == uiSuccess && Convert.ToBoolean(iPaused) && !m_StopRequested)
                                            {
                                                uiErrorCode = Session.chcQL800SDK.GetJobInformation(ref jobInformation);
                                            }
                                            else
                                            {
                                                uiErrorCode = Session.chcQL800SDK.GetLastJobCount(ref jobInformation);
                                            }

                                            if (uiErrorCode == uiSuccess && !m_StopRequested)
                                            {
                                                // Same lazy firmware read and version check as the
                                                // printing path.
                                                if (String.Equals(sPrinterFirmwareVersion, "NOVERSION", StringComparison.Ordinal))
                                                {
                                                    Session.iBackgroundWorkResult = Session.chcQL800SDK.GetFirmwareVersionPIC(ref sPrinterFirmwareVersion);
                                                }

                                                if (!(String.Equals(sPrinterFirmwareVersion, "1.0", StringComparison.Ordinal) ||
                                                    String.Equals(sPrinterFirmwareVersion, "1.1", StringComparison.Ordinal)))
                                                {
                                                    uiErrorCode = Session.chcQL800SDK.GetLinearInchesPrinted(ref jobInformation);
                                                }
                                                else
                                                {
                                                    jobInformation.iTotalPrintedDistanceInches = -1;
                                                }
                                            }
                                        }

                                        // Reached only when the whole chain of queries succeeded,
                                        // so the budget is restored only after a clean cycle.
                                        if (uiErrorCode == uiSuccess && !m_StopRequested)
                                        {
                                            // Reset the retry count back to the default.
                                            iNumberOfRetriesLeft = iNormalNumberOfRetries;
                                            //
                                            // Only report the printer as idle when it is not printing and has no errors.
                                            if (bPrinterReportsIdle && !bSystemError && !Convert.ToBoolean(iPrinting))
                                            {
                                                bPrinterIdle = true;
                                            }
                                            else
                                            {
                                                bPrinterIdle = false;
                                            }

                                            if (!m_StopRequested)
                                            {
                                                sErrorDescription = "";
                                                listWarningDescriptions.Clear();
                                                listErrorDescriptions.Clear();

                                                // Rebuilds the text and lists from the entries read
                                                // at the top of the cycle. The last Description
                                                // entry gives the text, Warning entries go to the
                                                // warning list and every other type goes to the
                                                // error list, each prefixed by GetErrorCodeWithType
                                                // as at least four hex digits, e.g. 0x1A gives 001A
                                                // followed by the description.
                                                foreach (Status status in Session.listPrinterStatus)
                                                {
                                                    if (status.iStatusType == uiStatusTypeDescription)
                                                    {
                                                        sErrorDescription = status.sErrorDescription;
                                                    }
                                                    else if (status.iStatusType == uiStatusTypeWarning)
                                                    {
                                                        listWarningDescriptions.Add(String.Format("{0} {1}", (Session.chcQL800SDK.GetErrorCodeWithType(status.iStatusCode)).ToString("X4"), status.sErrorDescription));
                                                    }
                                                    else
                                                    {
                                                        listErrorDescriptions.Add(String.Format("{0} {1}", (Session.chcQL800SDK.GetErrorCodeWithType(status.iStatusCode)).ToString("X4"), status.sErrorDescription));
                                                    }
                                                }

                                                // Sends the idle flag, job fields, text and both
                                                // lists to the form and waits until it has handled
                                                // them.
                                                m_frmMainForm.Invoke(m_frmMainForm.m_printerStatusDelegate, bPrinterIdle, jobInformation, sErrorDescription, listWarningDescriptions, listErrorDescriptions);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Check If we received an error connecting....
                        if (!m_StopRequested &&
                            ((Session.chcQL800SDK.GetErrorCodeActual(uiErrorCode) == uiErrorConnected) ||
                             (Session.chcQL800SDK.GetErrorCodeActual(uiErrorCode) == uiErrorSystemError)))
                        {
                            // Printer in use: the form is told, and since this path spends no
                            // retry it repeats every second for as long as the code persists,
                            // never reaching the prompt.
                            m_frmMainForm.Invoke(m_frmMainForm.m_connectionFailureDelegate, ConnectionResult.PrinterInUse);

                            // We don't know how long this issue will remain.....  Don't count these against the retries...
                            System.Threading.Thread.Sleep(1000);
                        }
                        else if (!m_StopRequested && uiErrorCode == uiErrorPrinterOffline)
                        {
                            // Offline: the form shows a connecting error, then up to four
                            // 30-second windows, about two minutes in all, wait for GetStatus to
                            // succeed.
                            m_frmMainForm.Invoke(m_frmMainForm.m_connectionFailureDelegate, ConnectionResult.ErrorTryingToConnect);

                            Stopwatch stopWatch = new Stopwatch();

                            for (int i = 0; !m_StopRequested && i < 4 && uiErrorCode != uiSuccess; i++)
                            {
                                // Wait up to 30 seconds for the printer to come back online, polling its status meanwhile.
                                // Once it answers, the outer loop gets all status again.
                                stopWatch.Start();

                                // GetStatus runs on every pass made during an even whole second of
                                // elapsed time, e.g. from 0.0 to 0.99 s and from 2.0 to 2.99 s,
                                // and not during odd seconds.
                                while (!m_StopRequested && stopWatch.IsRunning && stopWatch.ElapsedMilliseconds <= 30000 && uiErrorCode != uiSuccess)
                                {
                                    Application.DoEvents();

                                    if (stopWatch.Elapsed.Seconds % 2 == 0)
                                    {
                                        uiErrorCode = Session.chcQL800SDK.GetStatus((uint)Session.eLanguage, ref Session.listPrinterStatus);
                                    }
                                }

                                // Stop and Reset bring the elapsed time back to zero so the next
                                // window starts fresh.
                                stopWatch.Stop();
                                stopWatch.Reset();
                            }

                            // If the printer answered, the counter is left as it is and the next
                            // cycle reads full status again.
                            if (!m_StopRequested && uiErrorCode != uiSuccess)
                            {
                                iNumberOfRetriesLeft = -1;     // forces ShouldWeStopPolling
                            }
                        }
                        else if (uiErrorCode != uiSuccess)
                        {
                            // Any other failure costs one retry.
                            iNumberOfRetriesLeft--;
                        }

                        // The pause is skipped once the budget is spent so the prompt below
                        // appears at once.
                        if (!m_StopRequested && iNumberOfRetriesLeft > 0)
                        {
                            // Wait for a second so we don't poll the printer constantly
                            Thread.Sleep(1000);
                        }
                    }
                    else
                    {
                        // SDK creation failed: this costs a retry, and the next cycle tries to
                        // create the object again without pausing.
                        iNumberOfRetriesLeft--;
                    }

                    // Closes the port and marks completion before leaving, at whatever point of
                    // the cycle the stop was seen.
                    if (m_StopRequested)
                    {
                        Session.chcQL800SDK.ClosePort();
                        Session.bDoWorkCompleted = m_StopRequested;
                        bSdkInitialized = false;
                        break;
                    }
                    else if (!m_StopRequested && iNumberOfRetriesLeft <= 0)
                    {
                        // Budget spent: the form shows the connect error, the port is closed and
                        // bSdkInitialized is cleared so the next cycle creates a new SDK object,
                        // and then the user decides.
                        m_frmMainForm.Invoke(m_frmMainForm.m_connectionFailureDelegate, ConnectionResult.ErrorTryingToConnect);
                        Session.chcQL800SDK.ClosePort();
                        bSdkInitialized = false;

                        if (ShouldWeStopPolling(uiErrorCode))
                        {
                            // Stopping also asks the form to close through its close delegate.
                            m_StopRequested = true;
                            Session.bDoWorkCompleted = m_StopRequested;
                            m_frmMainForm.Invoke(m_frmMainForm.m_statusMonitorFormCloseDelegate, null, null);

                            break;
                        }
                        else
                        {
                            // Retry restores a full budget of three.
                            iNumberOfRetriesLeft = iNormalNumberOfRetries;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception ends polling for good after closing the port. Unless a stop was
                // requested, the form is told, so it shows the connecting error, not stale status.
                Session.chcQL800SDK.ClosePort();
                Session.bDoWorkCompleted = true;
                bSdkInitialized = false;
                if (!m_StopRequested)
                {
                    m_frmMainForm.Invoke(m_frmMainForm.m_connectionFailureDelegate, ConnectionResult.ErrorTryingToConnect);
                }
            }
        }

        /// <summary>
        /// Sets both the UI culture, which picks resource strings, and the formatting culture on
        /// the calling thread, the one running DoWork.
        /// </summary>
        private void ReloadResourceManager(LANGUAGE eLanguage)
        {
            String sCulture;

            // Any language not listed here selects en-US.
            switch (eLanguage)
            {
                case LANGUAGE.SPANISH:
                    sCulture = "es-ES";
                    break;
                case LANGUAGE.CHINESE:
                    sCulture = "zh-CN";
                    break;
                case LANGUAGE.FRENCH:
                    sCulture = "fr-FR";
                    break;
                case LANGUAGE.GERMAN:
                    sCulture = "de-DE";
                    break;
                default:
                    sCulture = "en-US";
                    break;
            }

            CultureInfo newCulture = new CultureInfo(sCulture);

            Thread.CurrentThread.CurrentUICulture = newCulture;
            Thread.CurrentThread.CurrentCulture = newCulture;
        }

        /// <summary>
        /// Shows the connection error with its code and description and asks the user whether to retry.
        /// </summary>
        /// <returns>True if the user chose to stop polling, or False to retry.</returns>
        private Boolean ShouldWeStopPolling(UInt32 uiErrorCode)
        {
            // Starts empty so the prompt can still be built if the SDK writes no description.
            String sDescription = "";

            Session.chcQL800SDK.GetErrorDescription(uiErrorCode, ref sDescription);

            DialogResult result;

            // The code shows as at least four uppercase hex digits, so 0x20013004 appears as
            // 20013004.
            result = MessageBox.Show(StatusMonitorRes.IDS_ERROR_CONNECT +
                                     "\n\n" +
                                      StatusMonitorRes.IDS_ERROR_CODE + " " + uiErrorCode.ToString("X4") +
                                     "\n" +
                                      StatusMonitorRes.IDS_ERROR_DESCRIPTION + " " + sDescription +
                                     "\n\n" +
                                      StatusMonitorRes.IDS_ERROR_RETRYMESSAGE, 
                                      StatusMonitorRes.IDS_STATUS_MONITOR_TITLE, 
                                      MessageBoxButtons.RetryCancel, 
                                      MessageBoxIcon.Error);

            // Only Retry continues polling; Cancel or any other result stops it.
            if (result == DialogResult.Retry)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clamps a percentage into the range 0 to 100: -5 becomes 0, 130 becomes 100, and 42 is
        /// kept. The polling loop applies it to the waste container level.
        /// </summary>
        public static void SanityCheckUsePercentage(ref int iPercentage)
        {
            if (iPercentage <= 0)
            {
                iPercentage = 0;
            }
            else if (iPercentage >= 100)
            {
                iPercentage = 100;
            }
        }
    }
}
