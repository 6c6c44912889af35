/*
 * Starts the status monitor. Main reads the -p (printer) and -l (language) arguments, falls back
 * to the current UI culture for the language, and goes on only when the registry check passes. It
 * then shows a disclaimer if License.txt names an alpha or gamma build, asks for a port when no
 * installed printer was given, and opens StatusMonitorForm unless a window titled for that printer
 * already exists, which is brought to the front instead. Session carries the printer, language and
 * version to the rest of the program.
 */
using System;
using System.Text;
using System.Windows.Forms;
using QLSControls;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Threading;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.Drawing.Printing;

namespace StatusMonitor
{	
	/// <summary>
	/// Contains Printer information
	/// </summary>
	public struct Printer
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="Name">Printer name</param>
		/// <param name="PortName">Printer Port name</param>
		public Printer(String Name, String PortName)
		{
			this.Name = Name;
			this.PortName = PortName;
			this.Port = IntPtr.Zero;
		}

		public String Name;
		public String PortName;
		public IntPtr Port;

		/// <summary>
		/// returns the printer Name
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Returns only Name, so anything that shows a Printer through ToString displays its
			// name.
			return this.Name;
		}
	}

	static class Startup
	{
        /// <summary>
        /// Win32 call used to bring an existing monitor window to the front.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);


        /// <summary>
        /// Main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Boolean bPrinterOption = false;
            Boolean bLanguageOption = false;
            Boolean bLanguagePassedIn = false;

            // Becomes true only when a -p value names an installed printer.
            Session.bPrinterPassedIn = false;

            // See if a printer name was passed in.
            foreach (String sArg in args)
            {
                // Options take their value from the next argument, e.g. -p "My Printer" -l de.
                // Only the first accepted printer and the first language value count.
                if (sArg.Equals("-p"))
                {
                    bPrinterOption = true;
                }
                else if ((bPrinterOption == true) && (Session.bPrinterPassedIn == false))
                {
                    String sPrinterName;

                    sPrinterName = sArg;
                    // Quotes are removed, and the name is accepted only if it matches an installed
                    // printer ignoring case, after which it takes the installed spelling. An
                    // unknown name is dropped, so a later -p can still supply one.
                    sPrinterName = sPrinterName.Replace("\"", string.Empty);

                    // Check if we have a valid printer before setting Session.printer.Name.
                    if (IsPrinterInstalled(sPrinterName) == true)
                    {
                        Session.printer.Name = sPrinterName;
                        CorrectCaseForPrinterName(ref Session.printer.Name);
                        Session.bPrinterPassedIn = true;
                    }

                    bPrinterOption = false;
                }
                else if (sArg.Equals("-l"))
                {
                    bLanguageOption = true;
                }
                else if ((bLanguageOption == true) && (bLanguagePassedIn == false))
                {
                    String sCulture;

                    // Only the exact values zh, es, fr or de pick a language; any other value,
                    // such as en or DE, gives English. The culture is also set on this thread for
                    // the dialogs shown before the form.
                    if (sArg.CompareTo("zh") == 0)
                    {
                        Session.eLanguage = LANGUAGE.CHINESE;
                        sCulture = "zh-CN";
                    }
                    else if (sArg.CompareTo("es") == 0)
                    {
                        Session.eLanguage = LANGUAGE.SPANISH;
                        sCulture = "es-ES";
                    }
                    else if (sArg.CompareTo("fr") == 0)
                    {
                        Session.eLanguage = LANGUAGE.FRENCH;
                        sCulture = "fr-FR";
                    }
                    else if (sArg.CompareTo("de") == 0)
                    {
                        Session.eLanguage = LANGUAGE.GERMAN;
                        sCulture = "de-DE";
                    }
                    else
                    {
                        Session.eLanguage = LANGUAGE.ENGLISH;
                        sCulture = "en-US";
                    }

                    CultureInfo newCulture = new CultureInfo(sCulture);

                    Thread.CurrentThread.CurrentUICulture = newCulture;
                    Thread.CurrentThread.CurrentCulture = newCulture;

                    bLanguageOption = false;
                    bLanguagePassedIn = true;
                }
                else if ((bLanguagePassedIn == true) && (Session.bPrinterPassedIn == true))
                {
                    break;
                }
            }

            // Without -l, the language follows the UI culture only on an exact name match, so
            // es-MX or de-AT gives English; the thread culture is left as it is.
            if (bLanguagePassedIn == false)
            {
                if (Thread.CurrentThread.CurrentUICulture.Name == "es-ES")
                {
                    Session.eLanguage = LANGUAGE.SPANISH;
                }
                else if (Thread.CurrentThread.CurrentUICulture.Name == "zh-CN")
                {
                    Session.eLanguage = LANGUAGE.CHINESE;
                }
                else if (Thread.CurrentThread.CurrentUICulture.Name == "fr-FR")
                {
                    Session.eLanguage = LANGUAGE.FRENCH;
                }
                else if (Thread.CurrentThread.CurrentUICulture.Name == "de-DE")
                {
                    Session.eLanguage = LANGUAGE.GERMAN;
                }
                else
                {
                    Session.eLanguage = LANGUAGE.ENGLISH;
                }
            }

            // A failed check shows an error and ends Main without opening the monitor.
            if (CheckDotNetVersionFromRegistry() == true)
            {
                DisplayAlphaGammaMessageIfNeeded();

                // Any exception from the dialogs or the form ends Main with no message.
                try
                {
                    // When no valid printer came from the arguments, the user picks one in
                    // PortSelect, and Cancel ends the program.
                    if (Session.bPrinterPassedIn == false)
                    {
                        // Select a PORT
                        PortSelect Select = new PortSelect();
                        Select.ShowDialog();

                        if (Select.DialogResult == DialogResult.Cancel)
                        {
                            return;
                        }
                    }

                    // A second instance for the same printer starts nothing new.
                    if (IsPrinterAlreadyBeingMonitored(Session.printer.Name) == false)
                    {
                        Application.Run(new StatusMonitorForm());
                    }
                }
                catch
                {
                }
            }
            else
            {
                MessageBoxEx.Show(StatusMonitorRes.STR_ERROR_DOT_NET_FRMWRK_VER, StatusMonitorRes.STR_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }

        /// <summary>
        /// Alpha is checked first, and both checks are case-insensitive substring matches on the
        /// version, so a version that mentions both shows only the alpha warning.
        /// </summary>
        public static void DisplayAlphaGammaMessageIfNeeded()
        {
            Session.sMaintenanceVersion = FindVersion();

            // If it's an alpha release
            if (Session.sMaintenanceVersion.ToLower().IndexOf(StatusMonitorRes.IDS_ALPHA.ToLower()) > -1)
            {
                Disclaimer disclaimer = new Disclaimer(String.Format(StatusMonitorRes.IDS_VERSION_WARNING, StatusMonitorRes.IDS_ALPHA));
                disclaimer.ShowDialog();
            }
            else if (Session.sMaintenanceVersion.ToLower().IndexOf(StatusMonitorRes.IDS_GAMMA.ToLower()) > -1)
            {
                Disclaimer gamma = new Disclaimer(String.Format(StatusMonitorRes.IDS_VERSION_WARNING, StatusMonitorRes.IDS_GAMMA));
                gamma.ShowDialog();
            }
        }

        /// <summary>
        /// Reads License.txt next to the executable and returns the trimmed text after Version: on
        /// the last line that contains it, e.g. "Version: 2.3 Gamma" gives "2.3 Gamma". If the file
        /// cannot be opened or has no such line, 1.1 is returned.
        /// </summary>
        public static String FindVersion()
        {
            String sVersion = "1.1"; // If no license file exists, this is a stable version.
            const String VersionTag = "Version:";
            String sSearch = "";

            try
            {
                String sLicensePath = Path.Combine(Application.StartupPath, "License.txt");

                StreamReader LicenseReader = new StreamReader(sLicensePath, System.Text.Encoding.UTF8, true, 128);

                while ((sSearch = LicenseReader.ReadLine()) != null)
                {
                    if (sSearch.Contains(VersionTag))
                    {
                        sVersion = sSearch.Substring(sSearch.IndexOf(VersionTag) + VersionTag.Length).Trim();
                    }
                }

                LicenseReader.Close();
            }
            catch { }

            return sVersion;
        }

        /// <summary>
        /// Compares against installed printer names ordinally, ignoring case.
        /// </summary>
        private static bool IsPrinterInstalled(String sPrinterName)
        {
            Int32 i;
            for (i = 0; i < PrinterSettings.InstalledPrinters.Count; i++)
            {
                if (sPrinterName.Equals(PrinterSettings.InstalledPrinters[i], StringComparison.OrdinalIgnoreCase) == true)
                {
                    // Found the printer.
                    return (true);
                }
            }

            return (false);
        }

        /// <summary>
        /// Replaces the name with the installed spelling; if several entries match the last one
        /// wins, and with no match the name is unchanged. Example: "my label printer" becomes "My
        /// Label Printer".
        /// </summary>
        private static void CorrectCaseForPrinterName(ref String sPrinterName)
        {
            Int32 i;
            for (i = 0; i < PrinterSettings.InstalledPrinters.Count; i++)
            {
                if (sPrinterName.Equals(PrinterSettings.InstalledPrinters[i], StringComparison.OrdinalIgnoreCase) == true)
                {
                    sPrinterName = PrinterSettings.InstalledPrinters[i];
                }
            }
        }

        /// <summary>
        /// Looks for any process whose main window title equals, case-sensitively, the title the
        /// form would use for this printer, and brings the first one found to the front.
        /// </summary>
        private static bool IsPrinterAlreadyBeingMonitored(String sPrinterName)
        {
            String sTitleBarText = String.Format(StatusMonitorRes.IDS_STATUS_MONITOR_TITLEBAR, sPrinterName);

			// Get all Processes
			Process[] localProcesses = Process.GetProcesses();

			// Loop through the localProcesses
            foreach (Process localProcess in localProcesses)
			{
				// Compare the name
				if (sTitleBarText.Equals(localProcess.MainWindowTitle))
				{
				    SetForegroundWindow(localProcess.MainWindowHandle);
                    return (true);
				}
			}

            return(false);
        }

        /// <summary>
        /// Returns true only if the NDP key has a subkey named exactly v3.5 whose Install value is
        /// 1 and whose SP value is 1; other versions never pass.
        /// </summary>
        public static bool CheckDotNetVersionFromRegistry()
        {
            bool bDotNetVersionOk = false;

            // Opens the local machine's hive.
            using (RegistryKey lm = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                foreach (string versionKeyName in lm.GetSubKeyNames())
                {
                    if (versionKeyName.StartsWith("v"))
                    {
                        RegistryKey versionKey = lm.OpenSubKey(versionKeyName);

                        string name = (string)versionKey.GetValue("Version", "");
                        string sp = versionKey.GetValue("SP", "").ToString();
                        string install = versionKey.GetValue("Install", "").ToString();

                        // Version keys with no Install value are only written to the console; the
                        // Version value is read only for that output.
                        if (install == "")
                            Console.WriteLine(versionKeyName + "  " + name);
                        else
                        {
                            if ((sp != "") && (install == "1") && (object.Equals(versionKeyName, "v3.5")) && (object.Equals(sp, "1")))
                                {
                                bDotNetVersionOk = true;
                            }
                        }

                        versionKey.Close();
                    }
                }
            }

            return (bDotNetVersionOk);
        }
    }
}
