/*
 * Opens the port selection dialog against the machine's CUPS queues, adding and removing a queue
 * with lpadmin where needed. The tests check which queues are listed, what OK stores in
 * Session.printer, how a language choice retranslates the dialog, and what happens when no QL-800
 * queue is found. Each dialog runs through Ui.Run, whose callback reads controls and then answers
 * or clicks to close it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace StatusMonitor.Tests
{
    public class PortSelectTests
    {
        /// <summary>
        /// Waits for lpadmin to exit, so the queue change is in place before the dialog asks CUPS.
        /// </summary>
        private static void Lpadmin(string sArguments)
        {
            Process.Start("lpadmin", sArguments).WaitForExit();
        }

        [Fact]
        public void ListsOnlyQL800QueuesAndOkRecordsThePort()
        {
            object[] aoItems = null;
            DialogResult result = DialogResult.None;
            // A second queue, Other, which the dialog must leave out of its list.
            Lpadmin("-p Other -E -v file:///dev/null");
            try
            {
                Session.eLanguage = LANGUAGE.ENGLISH;
                Ui.Run(() => result = new PortSelect().ShowDialog(), form =>
                {
                    aoItems = Ui.Field<ComboBox>(form, "cmbPrinterSelect").Items.Cast<object>().ToArray();
                    Ui.Field<Button>(form, "btnOK").PerformClick();
                    return true;
                });
            }
            finally
            {
                // Removed even when the test fails, so it cannot appear in other tests.
                Lpadmin("-x Other");
            }

            Assert.Equal(new object[] { "QL-800" }, aoItems);
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("QL-800", Session.printer.Name);
            // PortName is the queue's device URI.
            Assert.Equal("file:///dev/null", Session.printer.PortName);
        }

        [Fact]
        public void ChoosingALanguageReloadsTheDialogTexts()
        {
            string sLanguageGroup = null;
            string sFirstItem = null;
            Session.eLanguage = LANGUAGE.ENGLISH;

            Ui.Run(() => new PortSelect().ShowDialog(), form =>
            {
                // Index 4 is German, as the asserts show. The group title and the list's own items
                // switch to German at once.
                Ui.Field<ComboBox>(form, "cmbLanguage").SelectedIndex = 4;
                sLanguageGroup = Ui.Field<GroupBox>(form, "grpLanguage").Text;
                sFirstItem = Ui.Field<ComboBox>(form, "cmbLanguage").Items[0].ToString();
                Ui.Answer(form, DialogResult.Cancel);
                return true;
            });

            Assert.Equal("Sprache", sLanguageGroup);
            Assert.Equal("Englisch", sFirstItem);
            Assert.Equal(LANGUAGE.GERMAN, Session.eLanguage);
        }

        [Fact]
        public void WithoutAQL800QueueSaysNoPrinterInstalledAndCancels()
        {
            string sMessage = null;
            DialogResult result = DialogResult.None;
            string sServer = Environment.GetEnvironmentVariable("CUPS_SERVER");
            Session.eLanguage = LANGUAGE.ENGLISH;

            // A spooler with no queues: libcups reads CUPS_SERVER afresh on each new thread, so this one runs on its own.
            Environment.SetEnvironmentVariable("CUPS_SERVER", "/nonexistent/cups.sock");
            try
            {
                Ui.Run(() => result = new PortSelect().ShowDialog(), form =>
                {
                    if (form is PortSelect)
                    {
                        return false;
                    }
                    sMessage = Ui.BoxText(form);
                    Ui.Answer(form, DialogResult.OK);
                    return true;
                }, true);
            }
            finally
            {
                // Restores the caller's spooler setting, or removes the variable if it was unset.
                Environment.SetEnvironmentVariable("CUPS_SERVER", sServer);
            }

            // The verbatim string holds a backslash followed by n, not a line break, so the box
            // must show those two characters.
            Assert.Equal(@"No printer installed\nPlease add printer.", sMessage);
            Assert.Equal(DialogResult.Cancel, result);
        }
    }
}
