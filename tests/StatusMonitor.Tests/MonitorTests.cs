/*
 * Each test writes a printer file of Key=value lines, opens the monitor on it and checks the
 * window from a callback. The callback returns false until the awaited state has been drawn, and
 * true once it has closed the form or answered a box. Tests with several stages keep an iStep
 * counter in the closure and rewrite the file or click a control between stages, so later polls
 * see the change. Results are copied into locals inside the callback and asserted only after the
 * run has returned.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using QLSControls;
using Xunit;

namespace StatusMonitor.Tests
{
    /// <summary>
    /// The monitor window as the polling worker fills it from a printer stand-in file.
    /// </summary>
    public class MonitorTests
    {
        /// <summary>
        /// Gives -1 for a disabled bar, so an ink level the form rejected is told apart from a
        /// level of 0.
        /// </summary>
        private static int Level(StatusMonitorForm form, string sBar)
        {
            ColoredProgressBar bar = Ui.Field<ColoredProgressBar>(form, sBar);
            return bar.Enabled ? bar.Value : -1;
        }

        [Fact]
        public void ShowsStatusInkWasteAndJobFiguresOfAPrintingJob()
        {
            // Black=130 and Waste=130 lie out of range. The status lines put a warning in slot 1
            // and an error in slot 2, to check the order in which they are shown.
            PrinterFile.Write("Printing", "Idle=0", "Printing=1", "JobPrinted=7", "JobTotal=20", "JobSpeed=4", "Black=130", "Waste=130",
                "Status=1 0x2001101A Yellow ink low", "Status=2 0x20012005 Cover open");
            string[] asRows = null;
            int[] aiLevels = null;
            string[] asFigures = null;
            bool bCleaning = true;

            Ui.Monitor("Printing", form =>
            {
                StatusMonitorForm monitor = (StatusMonitorForm)form;
                // The speed label leaves its blank value once a poll has filled the job figures,
                // so waiting on it waits for a complete poll.
                if (Ui.Label(monitor, "lblPrintSpeed") == StatusMonitorRes.IDS_BLANK_VALUE)
                {
                    return false;
                }
                asRows = Ui.Rows(monitor);
                aiLevels = new[] { "pbBlack", "pbCyan", "pbMagenta", "pbYellow", "pgMaintenanceCartLevel" }.Select(s => Level(monitor, s)).ToArray();
                asFigures = new[] { "lblTotalLabelsPrinted", "lblPrintSpeed", "lblTotalLinearDistancePrinted" }.Select(s => Ui.Label(monitor, s)).ToArray();
                bCleaning = Ui.Field<ToolStripMenuItem>(monitor, "cleaningToolStripMenuItem").Enabled;
                form.Close();
                return true;
            });

            // Main status, then errors, then warnings, with the code's low 16 bits.
            Assert.Equal(new[] { "Ready", "2005 Cover open", "101A Yellow ink low" }, asRows);
            // An ink level out of range disables its bar; the waste level is clamped to 100.
            Assert.Equal(new[] { -1, 65, 50, 35, 100 }, aiLevels);
            // 40 in is shown as 1016 mm, which is 40 × 25.4. The speed of 4 in/sec appears as 100
            // mm/sec.
            Assert.Equal(new[] { "7", "100 mm / sec (4 in / sec)", "1016 mm (40 in)" }, asFigures);
            // With Printing=1 the cleaning menu is disabled.
            Assert.False(bCleaning);
        }

        [Fact]
        public void IdlePrinterOffersCleaningAndShowsTheLastJob()
        {
            // The only key written is LinearInches=0. The test expects the last job's count of 12
            // and no setting for speed or distance.
            PrinterFile.Write("Idle", "LinearInches=0");
            string[] asFigures = null;

            Ui.Monitor("Idle", form =>
            {
                StatusMonitorForm monitor = (StatusMonitorForm)form;
                if (!Ui.Field<ToolStripMenuItem>(monitor, "cleaningToolStripMenuItem").Enabled)
                {
                    return false;
                }
                asFigures = new[] { "lblTotalLabelsPrinted", "lblPrintSpeed", "lblTotalLinearDistancePrinted" }.Select(s => Ui.Label(monitor, s)).ToArray();
                form.Close();
                return true;
            });

            Assert.Equal(new[] { "12", "No Setting", "No Setting" }, asFigures);
        }

        [Fact]
        public void PrinterErrorBlanksTheFiguresUntilCancelJobClearsIt()
        {
            // Status slot 0 holds the main status, here a jam that replaces Ready as the only row.
            PrinterFile.Write("Jammed", "Idle=0", "Printing=1", "JobPrinted=7", "JobSpeed=4", "Status=0 12 Paper jam");
            int iStep = 0;
            string[] asFigures = null;
            int iBlack = -1;

            Ui.Monitor("Jammed", form =>
            {
                StatusMonitorForm monitor = (StatusMonitorForm)form;
                string[] asRows = Ui.Rows(monitor);
                // Step 0 waits for the jam alone, records the figures and the black level, then
                // cancels the job. Step 1 waits for Ready before closing. Every other call returns
                // false and waits for the next poll.
                if (iStep == 0 && asRows.SequenceEqual(new[] { "Paper jam" }))
                {
                    asFigures = new[] { "lblTotalLabelsPrinted", "lblPrintSpeed", "lblTotalLinearDistancePrinted" }.Select(s => Ui.Label(monitor, s)).ToArray();
                    iBlack = Ui.Field<ColoredProgressBar>(monitor, "pbBlack").Value;
                    Ui.Field<Button>(monitor, "btnCancelJob").PerformClick();
                    iStep = 1;
                }
                else if (iStep == 1 && asRows.SequenceEqual(new[] { "Ready" }))
                {
                    form.Close();
                    return true;
                }
                return false;
            });

            // While the error is shown, the three figures read No Setting and the black bar reads
            // 0.
            Assert.Equal(Enumerable.Repeat("No Setting", 3), asFigures);
            Assert.Equal(0, iBlack);
            string sPrinter = PrinterFile.Read("Jammed");
            Assert.DoesNotContain("Paper jam", sPrinter);
            // The last Printing= line in the file must read Printing=0, so cancelling wrote to the
            // printer file.
            Assert.EndsWith("Printing=0", sPrinter.Split('\n').Last(s => s.StartsWith("Printing=")));
        }

        [Fact]
        public void PrinterInUseOrOfflineIsShownUntilItAnswersAgain()
        {
            PrinterFile.Write("Busy", "InUse=1");
            int iStep = 0;

            // In use costs no retries and offline waits for the printer, so neither asks to retry.
            Ui.Monitor("Busy", form =>
            {
                // Any box, such as a retry question, would reach the callback as a form other than
                // the monitor and fail this check.
                Assert.IsType<StatusMonitorForm>(form);
                string[] asRows = Ui.Rows((StatusMonitorForm)form);
                if (iStep == 0 && asRows.SequenceEqual(new[] { "Printer is in use" }))
                {
                    // Four seconds of the in-use state pass before the file changes, giving
                    // further polls the chance to raise a box if they would.
                    Thread.Sleep(4000);
                    // Online=0 takes the printer offline. The next stage waits for the connection
                    // error row.
                    PrinterFile.Write("Busy", "Online=0");
                    iStep = 1;
                }
                else if (iStep == 1 && asRows.Length == 1 && asRows[0].StartsWith("An error occurred while attempting to connect to the printer."))
                {
                    // Rewriting the file with no keys brings the printer back, and the monitor
                    // must then show Ready.
                    PrinterFile.Write("Busy");
                    iStep = 2;
                }
                else if (iStep == 2 && asRows.SequenceEqual(new[] { "Ready" }))
                {
                    form.Close();
                    return true;
                }
                return false;
            });
        }

        [Fact]
        public void FailingConnectionAsksToRetryAndCancelClosesTheMonitor()
        {
            // With the file gone, the printer port cannot be opened.
            File.Delete(PrinterFile.Path("Missing"));
            string sMessage = null;
            string sRow = null;

            Ui.Monitor("Missing", form =>
            {
                // Only the retry box is acted on. Calls made with the monitor itself are passed
                // over.
                if (form is StatusMonitorForm)
                {
                    return false;
                }
                sMessage = Ui.BoxText(form);
                // The monitor is taken to be the first open form, with the box above it.
                sRow = Ui.Rows((StatusMonitorForm)Application.OpenForms[0])[0];
                Ui.Answer(form, DialogResult.Cancel);
                return true;
            });

            // Application.Run has returned: Cancel closed the monitor.
            Assert.StartsWith("An error occurred while attempting to connect to the printer.", sRow);
            Assert.Contains("Error Code 20013001\nError Description Unable to open the printer port.", sMessage);
            // The worker's completion flag is set once Cancel has ended the run.
            Assert.True(Session.bDoWorkCompleted);
        }

        [Fact]
        public void AboutShowsTheVersionAndExitStopsPolling()
        {
            PrinterFile.Write("About");
            // The expected About text shows this version after the program's own.
            Session.sMaintenanceVersion = "2.1";
            string sMessage = null;
            Thread pollingThread = null;

            Ui.Monitor("About", form =>
            {
                if (!(form is StatusMonitorForm))
                {
                    sMessage = Ui.BoxText(form);
                    Ui.Answer(form, DialogResult.OK);
                    return true;
                }
                // With only the monitor open, no box is showing. The first time, About is clicked.
                // Once its box has been answered and sMessage is set, Exit is clicked and the
                // callback ends.
                if (Application.OpenForms.Count == 1)
                {
                    // Read on each call, so the thread is at hand after Exit.
                    pollingThread = Ui.Field<Thread>(form, "m_pollingThread");
                    ToolStripMenuItem item = Ui.Field<ToolStripMenuItem>(form, sMessage == null ? "aboutToolStripMenuItem" : "exitToolStripMenuItem");
                    // BeginInvoke defers the click until after this callback, so About's modal box
                    // is not opened from inside it.
                    form.BeginInvoke((MethodInvoker)item.PerformClick);
                    return sMessage != null;
                }
                return false;
            });

            Assert.Equal("Status Monitor\n\n\t v 2.0.65 2.1", sMessage);
            // Exit must let the polling thread end within seven seconds.
            Assert.True(pollingThread.Join(7000));
            // The help file named in the resources sits beside the program's assembly.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(new Uri(typeof(StatusMonitorForm).Assembly.CodeBase).LocalPath), StatusMonitorRes.IDS_HELPFILENAME)));
        }
    }
}
