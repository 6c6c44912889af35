/*
 * Process-wide static state for the monitor: the selected printer and its port, the UI language,
 * and flags, results and statuses for polling, cleaning and background work.
 */
using System.Collections.Generic;
using QL_800SDK;
using StatusMonitor;

namespace StatusMonitor
{
    /// <summary>
    /// These values are not combo positions; PortSelect maps each one to an index with a switch.
    /// </summary>
    public enum LANGUAGE
    {
        ENGLISH = 1033,
        SPANISH = 3082,
        CHINESE = 2052,
        FRENCH = 12,
        GERMAN = 7,
    }

    internal static class Session
    {
        public static Printer printer;
        public static LANGUAGE eLanguage;
        public static string sMaintenanceVersion;

        public static bool bPrinterPassedIn;
        public static bool bPollingActive;
        public static bool bCleaningActive;
        public static bool bDoWorkCompleted;

        public static uint iBackgroundWorkResult;

        public static int iWasteInkContainerLevel;

        public static InkStatus structInkStatus;

        public static QL_800SDKClass chcQL800SDK;
        public static List<Status> listPrinterStatus;
    }
}
