/*
 * Drives the cleaning actions against printer files in two ways. Through the monitor's menu while
 * the printer is idle, each click writes its script's name to LastCleaning. Through the worker
 * function itself while the file says Printing=1, a refusal box must appear and nothing is
 * written.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using QL_800SDK;
using Xunit;

namespace StatusMonitor.Tests
{
    public class CleaningTests
    {
        [Fact]
        public void LightAndHeavyCleaningRunTheirScriptsWhileIdle()
        {
            PrinterFile.Write("Cleaning");
            string sAfterLight = null;

            // Returning false keeps the callback coming back until a poll has found the printer
            // idle and enabled the light item.
            Ui.Monitor("Cleaning", form =>
            {
                ToolStripMenuItem light = Ui.Field<ToolStripMenuItem>(form, "lightToolStripMenuItem");
                if (!light.Enabled)
                {
                    return false;
                }
                light.PerformClick();
                // Read between the two clicks, because the heavy click overwrites LastCleaning.
                sAfterLight = PrinterFile.Read("Cleaning");
                Ui.Field<ToolStripMenuItem>(form, "heavyToolStripMenuItem").PerformClick();
                form.Close();
                return true;
            });

            Assert.Contains("LastCleaning=MSCleanQuick", sAfterLight);
            Assert.Contains("LastCleaning=MSCleanFull", PrinterFile.Read("Cleaning"));
        }

        [Fact]
        public void CleaningWhilePrintingIsRefused()
        {
            PrinterFile.Write("Busy cleaning", "Printing=1");
            UInt32 uiErrorCode = 0;
            // The session's SDK object is opened on this printer's file, so the worker sees
            // Printing=1.
            Session.chcQL800SDK = new QL_800SDKClass("Busy cleaning", ref uiErrorCode);
            string sMessage = null;

            // The worker's own function, called on the UI thread: Mono's windows misbehave after a box on a pool thread.
            Ui.Run(() => BackgroundWorkerFunctions.bw_StartCleaning(null, new DoWorkEventArgs(MaintenanceScript.MSCleanFull)), form =>
            {
                sMessage = Ui.BoxText(form);
                Ui.Answer(form, DialogResult.OK);
                return true;
            });

            Assert.Equal("Unable to Start Cleaning at this Time.", sMessage);
            Assert.DoesNotContain("MSClean", PrinterFile.Read("Busy cleaning"));
            // A refused start leaves bCleaningActive false.
            Assert.False(Session.bCleaningActive);
        }
    }
}
