using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share the process-wide Session, the printer files and the registry, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StatusMonitor.Tests
{
    /// <summary>
    /// Drives the windows that the program opens, as a user would, on a thread of its own for each test.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// One UI thread serves every test, as one serves the program: Mono binds its Windows Forms
        /// synchronization context, which BackgroundWorker reports through, to the first thread that makes a control.
        /// </summary>
        private static readonly BlockingCollection<Action> m_queueUiWork = new BlockingCollection<Action>();

        static Ui()
        {
            Thread thread = new Thread(() =>
            {
                foreach (Action work in m_queueUiWork.GetConsumingEnumerable())
                {
                    work();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Runs action on the UI thread (or on a new thread of its own); while that thread pumps messages, a timer
        /// hands each open, visible form to handler until handler answers true for it. Past the time limit every
        /// open form is closed and the test fails. Exceptions from action or handler fail the test.
        /// </summary>
        public static void Run(Action action, Func<Form, bool> handler, bool bOwnThread = false)
        {
            Exception exFailure = null;
            bool bTimedOut = false;
            Action work = () =>
            {
                // Each test starts in the culture of a new thread, whatever the last one chose.
                Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                HashSet<Form> setHandled = new HashSet<Form>();
                Stopwatch stopWatch = Stopwatch.StartNew();
                bool bBusy = false;
                using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
                {
                    timer.Interval = 100;
                    timer.Tick += (sender, e) =>
                    {
                        if (bBusy)
                        {
                            return;
                        }
                        bBusy = true;
                        try
                        {
                            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                            {
                                if (stopWatch.ElapsedMilliseconds > 30000 || exFailure != null)
                                {
                                    bTimedOut |= exFailure == null;
                                    form.BeginInvoke((MethodInvoker)form.Close);
                                }
                                else if (form.Visible && !setHandled.Contains(form) && handler(form))
                                {
                                    setHandled.Add(form);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            exFailure = exFailure ?? ex;
                        }
                        finally
                        {
                            bBusy = false;
                        }
                    };
                    timer.Start();
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        exFailure = exFailure ?? ex;
                    }
                }
            };

            if (bOwnThread)
            {
                Thread thread = new Thread(() => work());
                thread.Start();
                thread.Join();
            }
            else
            {
                using (ManualResetEventSlim done = new ManualResetEventSlim())
                {
                    m_queueUiWork.Add(() =>
                    {
                        work();
                        done.Set();
                    });
                    done.Wait();
                }
            }
            if (exFailure != null)
            {
                throw new Exception("Failed on the UI thread", exFailure);
            }
            Assert.False(bTimedOut, "A window stayed open past the time limit.");
        }

        /// <summary>
        /// Answers a modal window, on its own thread, as the button that gives result would.
        /// </summary>
        public static void Answer(Form form, DialogResult result)
        {
            form.BeginInvoke((MethodInvoker)(() => form.DialogResult = result));
        }

        /// <summary>
        /// The message of a message box (Mono's MessageBoxForm keeps it in msgbox_text).
        /// </summary>
        public static string BoxText(Form form)
        {
            return Field<string>(form, "msgbox_text");
        }

        public static T Field<T>(object oObject, string sName)
        {
            return (T)oObject.GetType().GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oObject);
        }

        public static string[] Rows(StatusMonitorForm form)
        {
            return Field<ListView>(form, "lvPrinterStatus").Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
        }

        public static string Label(StatusMonitorForm form, string sName)
        {
            return Field<Label>(form, sName).Text;
        }

        /// <summary>
        /// Calls Startup.Main as the program's start does.
        /// </summary>
        public static void Main(params string[] asArgs)
        {
            typeof(Startup).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { asArgs });
        }

        /// <summary>
        /// Opens the monitor for a printer, in English, as Main does after the printer is chosen.
        /// </summary>
        public static void Monitor(string sPrinterName, Func<Form, bool> handler)
        {
            Session.printer = new Printer(sPrinterName, "");
            Session.eLanguage = LANGUAGE.ENGLISH;
            Run(() => Application.Run(new StatusMonitorForm()), handler);
        }
    }

    /// <summary>
    /// Printer stand-in files for the tests, in a folder of their own that QL800_DEVICE_DIR points at.
    /// </summary>
    internal static class PrinterFile
    {
        private static readonly string sFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "StatusMonitor.Tests.printers");

        private const string sIdlePrinter = "Online=1\nInUse=0\nIdle=1\nPrinting=0\nPaused=0\nFirmware=1.2\nBlack=80\nCyan=65\nMagenta=50\nYellow=35\n" +
            "Waste=20\nJobLength=-1\nJobWidth=-1\nJobPrinted=-1\nJobTotal=-1\nJobSpeed=-1\nLastJobCount=12\nLinearInches=40\nStatus=0 0 Ready\n";

        static PrinterFile()
        {
            Directory.CreateDirectory(sFolder);
            Environment.SetEnvironmentVariable("QL800_DEVICE_DIR", sFolder);
        }

        /// <summary>
        /// Writes an idle, ready printer; each extra "Key=Value" line overrides that key, each "Status=" line adds an entry.
        /// </summary>
        public static void Write(string sPrinterName, params string[] asLines)
        {
            List<string> listLines = sIdlePrinter.Split('\n').ToList();
            foreach (string sLine in asLines)
            {
                int iIndex = sLine.StartsWith("Status=") ? -1 : listLines.FindIndex(s => s.Split('=')[0] == sLine.Split('=')[0]);
                listLines[iIndex < 0 ? listLines.Count - 1 : iIndex] = sLine;
                listLines.Add("");
            }

            // Mono refuses, within one process, a write while the polling thread reads the file: try again.
            for (int iTry = 0; ; iTry++)
            {
                try
                {
                    File.WriteAllText(Path(sPrinterName), string.Join("\n", listLines));
                    return;
                }
                catch (IOException) when (iTry < 50)
                {
                    Thread.Sleep(20);
                }
            }
        }

        public static string Read(string sPrinterName)
        {
            return File.ReadAllText(Path(sPrinterName));
        }

        public static string Path(string sPrinterName)
        {
            return System.IO.Path.Combine(sFolder, sPrinterName + ".txt");
        }
    }
}
