/*
 * Runs the program's start-up path: Main with command-line options for printer and language, the
 * registry check for .NET 3.5 SP1, and the licence check that may show a disclaimer. Tests that
 * change the registry key or write License.txt put back the key and delete the file in finally
 * blocks. Later tests, and the first assert of each of these, rely on that starting state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using QLSControls;
using Xunit;

namespace StatusMonitor.Tests
{
    public class StartupTests
    {
        /// <summary>
        /// The key that CheckDotNetVersionFromRegistry reads. Its Install and SP values decide the
        /// result.
        /// </summary>
        private const string sNdpKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5";

        [Fact]
        public void NamedPrinterOpensItsMonitorInTheChosenLanguage()
        {
            PrinterFile.Write("QL-800");
            string sTitle = null;
            string sCleaningMenu = null;

            // Quotes are stripped and the name is spelled as CUPS has it installed.
            Ui.Run(() => Ui.Main("-p", "\"ql-800\"", "-l", "fr"), form =>
            {
                Assert.IsType<StatusMonitorForm>(form);
                sTitle = form.Text;
                sCleaningMenu = Ui.Field<ToolStripMenuItem>(form, "cleaningToolStripMenuItem").Text;
                form.Close();
                return true;
            });

            Assert.Equal("Moniteur d'état pour QL-800", sTitle);
            Assert.Equal("&Nettoyage", sCleaningMenu);
            Assert.Equal(LANGUAGE.FRENCH, Session.eLanguage);
        }

        /// <summary>
        /// An unsupported -l value with the invariant culture gives English. Without -l the UI
        /// culture decides: es-ES gives Spanish, while es-MX stays English.
        /// </summary>
        [Theory]
        [InlineData(new[] { "-p", "nosuch", "-l", "ja" }, "", LANGUAGE.ENGLISH, "Printer")]
        [InlineData(new[] { "-p", "nosuch" }, "es-ES", LANGUAGE.SPANISH, "Impresora")]
        [InlineData(new[] { "-p", "nosuch" }, "es-MX", LANGUAGE.ENGLISH, "Printer")]
        public void UnknownPrinterFallsBackToTheDialogInTheSettledLanguage(string[] asArgs, string sUiCulture, LANGUAGE eExpected, string sPrinterGroup)
        {
            string sGroupText = null;
            bool bMonitorOpened = false;

            Ui.Run(() =>
            {
                // Set on the thread that runs Main, and before Main, so the language is settled
                // from it.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(sUiCulture);
                Ui.Main(asArgs);
            }, form =>
            {
                // The |= keeps a sighting of the monitor even if a later form is the dialog.
                bMonitorOpened |= form is StatusMonitorForm;
                sGroupText = Ui.Field<GroupBox>(form, "grpPrinter").Text;
                Ui.Answer(form, DialogResult.Cancel);
                return true;
            });

            // Cancel in the dialog ends the program without a monitor.
            Assert.False(bMonitorOpened);
            Assert.Equal(sPrinterGroup, sGroupText);
            Assert.Equal(eExpected, Session.eLanguage);
        }

        [Fact]
        public void DotNetCheckNeedsVersion35ServicePack1()
        {
            Assert.True(Startup.CheckDotNetVersionFromRegistry());
            try
            {
                // SP 2 is refused as well, so the check wants exactly 1, not at least 1.
                Registry.LocalMachine.OpenSubKey(sNdpKey, true).SetValue("SP", 2);
                Assert.False(Startup.CheckDotNetVersionFromRegistry());

                Registry.LocalMachine.DeleteSubKeyTree(sNdpKey);
                Assert.False(Startup.CheckDotNetVersionFromRegistry());

                // Without it, Main shows the error box and ends before any dialog.
                string sMessage = null;
                // Main's Application.Exit posts a quit message that Mono sends to the first UI thread: drain it.
                Ui.Run(() =>
                {
                    Ui.Main("-p", "QL-800");
                    Application.DoEvents();
                }, form =>
                {
                    sMessage = Ui.BoxText(form);
                    Ui.Answer(form, DialogResult.OK);
                    return true;
                });
                Assert.Equal(".NET Framework Version 2.0 or above is required.", sMessage);
            }
            finally
            {
                // Puts back Install 1 and SP 1, the state the first assert expects.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(sNdpKey))
                {
                    key.SetValue("Install", 1);
                    key.SetValue("SP", 1);
                }
            }
        }

        [Fact]
        public void GammaLicenseShowsTheDisclaimerAndItsVersion()
        {
            string sLicense = Path.Combine(Application.StartupPath, "License.txt");
            // Before License.txt is written, FindVersion gives 1.1.
            Assert.Equal("1.1", Startup.FindVersion());
            try
            {
                // The file has two Version lines. The later one, 2.1 Gam* 3, is the one kept, and
                // the disclaimer must follow.
                File.WriteAllText(sLicense, "Product licence\nVersion: 2.0\nTerms\nVersion: 2.1 Gam* 3\n");
                string sDisclaimer = null;

                Ui.Run(Startup.DisplayAlphaGammaMessageIfNeeded, form =>
                {
                    Assert.IsType<Disclaimer>(form);
                    // The disclaimer's text is read from its first control.
                    sDisclaimer = form.Controls[0].Text;
                    Ui.Answer(form, DialogResult.OK);
                    return true;
                });

                // The last Version line wins, and Help > About shows it.
                Assert.Equal("2.1 Gam* 3", Session.sMaintenanceVersion);
                Assert.StartsWith("Due to limitations in codec support", sDisclaimer);
            }
            finally
            {
                File.Delete(sLicense);
            }
        }
    }
}
