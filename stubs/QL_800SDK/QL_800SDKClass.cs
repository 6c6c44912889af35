// Stand-in for the printer maker's QL-800 SDK (namespace QL_800SDK): only the members StatusMonitor calls,
// doing their work against a printer stand-in, one plain text file a printer (see QL-800.txt beside this file).
using System;
using System.Collections.Generic;
using System.IO;

namespace QL_800SDK
{
    /// <summary>
    /// The cleaning scripts that RunMaintenanceScript runs.
    /// </summary>
    public enum MaintenanceScript
    {
        MSCleanQuick,
        MSCleanFull,
    }

    /// <summary>
    /// One ink cartridge's level.
    /// </summary>
    public struct InkLevel
    {
        public int iPercentRemaining;
    }

    /// <summary>
    /// The four ink cartridges' levels.
    /// </summary>
    public struct InkStatus
    {
        public InkLevel ikBlack;
        public InkLevel ikCyan;
        public InkLevel ikMagenta;
        public InkLevel ikYellow;
    }

    /// <summary>
    /// One status entry: type 0 is a description, 1 a warning, 2 an error, 3 a replace and 4 a fatal entry.
    /// </summary>
    public struct Status
    {
        public UInt32 iStatusType;
        public UInt32 iStatusCode;
        public String sErrorDescription;
    }

    /// <summary>
    /// The current job's figures, the last job's count and the linear inches printed.
    /// </summary>
    public struct JobInformation
    {
        public int iLength;
        public int iPrinted;
        public int iSpeed;
        public int iTotal;
        public int iWidth;
        public int iLastTotal;
        public int iTotalPrintedDistanceInches;
    }

    /// <summary>
    /// Talks to one printer: its file, named after the printer, in the folder that QL800_DEVICE_DIR names.
    /// Every call reads the file afresh, so a hand edit shows at the next call; writes go to the same file.
    /// A code's type sits in bits 12 to 15 and its actual code in bits 0 to 11.
    /// </summary>
    public class QL_800SDKClass
    {
        #region Codes
        public const UInt32 ERROR_SUCCESS = 0x20010000;
        private const UInt32 ERROR_PORT_NOT_OPEN = 0x20013001;
        private const UInt32 ERROR_PORT_IN_USE = 0x20013002;
        private const UInt32 ERROR_PRINTER_OFFLINE = 0x20013004;
        private const UInt32 ERROR_SYSTEM = 0x20013007;

        private const int iInkTypeWaste = 27;
        private const UInt32 uiStatusCodePrinterError = 12;

        private static readonly Dictionary<UInt32, String> m_dictErrorDescriptions = new Dictionary<UInt32, String>
        {
            { ERROR_SUCCESS, "The operation completed successfully." },
            { ERROR_PORT_NOT_OPEN, "Unable to open the printer port." },
            { ERROR_PORT_IN_USE, "The printer port is in use by another program." },
            { ERROR_PRINTER_OFFLINE, "The printer is offline." },
            { ERROR_SYSTEM, "System error: the printer gave an answer that cannot be read." },
        };
        #endregion

        private readonly String m_sPrinterFile;
        private readonly object m_oLock = new object();

        /// <summary>
        /// Opens the printer's port: fails when the printer's file does not exist.
        /// </summary>
        public QL_800SDKClass(String sPrinterName, ref UInt32 uiErrorCode)
        {
            m_sPrinterFile = Path.Combine(Environment.GetEnvironmentVariable("QL800_DEVICE_DIR") ?? ".", sPrinterName + ".txt");
            uiErrorCode = File.Exists(m_sPrinterFile) ? ERROR_SUCCESS : ERROR_PORT_NOT_OPEN;
        }

        #region Error codes
        public UInt32 GetErrorCodeWithType(UInt32 uiErrorCode)
        {
            return uiErrorCode & 0xFFFF;
        }

        public UInt32 GetErrorCodeActual(UInt32 uiErrorCode)
        {
            return uiErrorCode & 0x0FFF;
        }

        public UInt32 GetErrorDescription(UInt32 uiErrorCode, ref String sDescription)
        {
            if (!m_dictErrorDescriptions.TryGetValue(uiErrorCode, out sDescription))
            {
                sDescription = "Unknown error.";
            }
            return ERROR_SUCCESS;
        }
        #endregion

        #region Queries
        public UInt32 GetStatus(UInt32 uiLanguage, ref List<Status> listStatus)
        {
            List<Status> listRead;
            Dictionary<String, String> dictValues;
            UInt32 uiResult = ReadPrinter(out dictValues, out listRead);
            if (uiResult == ERROR_SUCCESS)
            {
                listStatus = listRead;
            }
            return uiResult;
        }

        public UInt32 GetAdjustedInkLevels(ref InkStatus structInkStatus)
        {
            InkStatus structRead = new InkStatus();
            UInt32 uiResult = ReadValues(v =>
            {
                structRead.ikBlack.iPercentRemaining = Number(v, "Black");
                structRead.ikCyan.iPercentRemaining = Number(v, "Cyan");
                structRead.ikMagenta.iPercentRemaining = Number(v, "Magenta");
                structRead.ikYellow.iPercentRemaining = Number(v, "Yellow");
            });
            if (uiResult == ERROR_SUCCESS)
            {
                structInkStatus = structRead;
            }
            return uiResult;
        }

        /// <summary>
        /// Only the waste ink container (ink type 27) is known; any other type is a system error.
        /// </summary>
        public UInt32 GetUsePercentage(int iInkType, ref int iPercentage)
        {
            int iRead = 0;
            UInt32 uiResult = ReadValues(v => iRead = Number(v, "Waste"));
            if (uiResult == ERROR_SUCCESS && iInkType != iInkTypeWaste)
            {
                uiResult = ERROR_SYSTEM;
            }
            if (uiResult == ERROR_SUCCESS)
            {
                iPercentage = iRead;
            }
            return uiResult;
        }

        public UInt32 IsPrinterIdle(ref Boolean bIdle)
        {
            int iIdle = 0;
            UInt32 uiResult = ReadValues(v => iIdle = Number(v, "Idle"));
            if (uiResult == ERROR_SUCCESS)
            {
                bIdle = iIdle != 0;
            }
            return uiResult;
        }

        public UInt32 IsPrinterPrinting(ref int iPrinting)
        {
            return ReadNumber("Printing", ref iPrinting);
        }

        public UInt32 IsPrinterPaused(ref int iPaused)
        {
            return ReadNumber("Paused", ref iPaused);
        }

        public UInt32 GetJobInformation(ref JobInformation jobInformation)
        {
            JobInformation jobRead = jobInformation;
            UInt32 uiResult = ReadValues(v =>
            {
                jobRead.iLength = Number(v, "JobLength");
                jobRead.iWidth = Number(v, "JobWidth");
                jobRead.iPrinted = Number(v, "JobPrinted");
                jobRead.iTotal = Number(v, "JobTotal");
                jobRead.iSpeed = Number(v, "JobSpeed");
            });
            if (uiResult == ERROR_SUCCESS)
            {
                jobInformation = jobRead;
            }
            return uiResult;
        }

        public UInt32 GetLastJobCount(ref JobInformation jobInformation)
        {
            return ReadNumber("LastJobCount", ref jobInformation.iLastTotal);
        }

        public UInt32 GetLinearInchesPrinted(ref JobInformation jobInformation)
        {
            return ReadNumber("LinearInches", ref jobInformation.iTotalPrintedDistanceInches);
        }

        public UInt32 GetFirmwareVersionPIC(ref String sVersion)
        {
            String sRead = null;
            UInt32 uiResult = ReadValues(v => v.TryGetValue("Firmware", out sRead));
            if (uiResult == ERROR_SUCCESS && sRead != null)
            {
                sVersion = sRead;
            }
            return uiResult;
        }

        /// <summary>
        /// Cleaning is allowed only while the printer is idle and not printing: 1 if so, 0 if not.
        /// </summary>
        public UInt32 IsOKToClean(ref int iOkToClean)
        {
            int iOk = 0;
            UInt32 uiResult = ReadValues(v => iOk = (Number(v, "Idle") != 0 && Number(v, "Printing") == 0) ? 1 : 0);
            if (uiResult == ERROR_SUCCESS)
            {
                iOkToClean = iOk;
            }
            return uiResult;
        }
        #endregion

        #region Commands
        /// <summary>
        /// Records in the printer's file which script ran.
        /// </summary>
        public UInt32 RunMaintenanceScript(MaintenanceScript script)
        {
            return WritePrinter(listLines => SetValue(listLines, "LastCleaning", script.ToString()));
        }

        /// <summary>
        /// Ends the current job: the printer stops printing and is no longer paused.
        /// </summary>
        public UInt32 CancelPrintJob()
        {
            return WritePrinter(listLines =>
            {
                SetValue(listLines, "Printing", "0");
                SetValue(listLines, "Paused", "0");
            });
        }

        /// <summary>
        /// Drops the printer error entries (description entries with code 12).
        /// </summary>
        public UInt32 ClearPaperPathError()
        {
            return WritePrinter(listLines => listLines.RemoveAll(sLine =>
            {
                Status status;
                return ParseStatus(sLine, out status) && status.iStatusType == 0 && status.iStatusCode == uiStatusCodePrinterError;
            }));
        }

        /// <summary>
        /// Nothing stays open between calls, so there is nothing to close.
        /// </summary>
        public UInt32 ClosePort()
        {
            return ERROR_SUCCESS;
        }
        #endregion

        #region Printer file
        /// <summary>
        /// Reads the file: "Key=Value" lines, "Status=TYPE CODE DESCRIPTION" lines and "#" comments. A missing
        /// file cannot be opened, a value that is not a number (Firmware and LastCleaning aside) is a system
        /// error, and InUse=1 or Online=0 answer in use or offline.
        /// </summary>
        private UInt32 ReadPrinter(out Dictionary<String, String> dictValues, out List<Status> listStatus)
        {
            dictValues = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
            listStatus = new List<Status>();
            String[] asLines;
            lock (m_oLock)
            {
                try
                {
                    asLines = File.ReadAllLines(m_sPrinterFile);
                }
                catch (Exception)
                {
                    return ERROR_PORT_NOT_OPEN;
                }
            }

            foreach (String sLine in asLines)
            {
                Status status;
                int iEquals = sLine.IndexOf('=');
                int iNumber;
                if (sLine.TrimStart().StartsWith("#") || iEquals < 0)
                {
                    continue;
                }
                if (ParseStatus(sLine, out status))
                {
                    listStatus.Add(status);
                    continue;
                }

                String sKey = sLine.Substring(0, iEquals).Trim();
                String sValue = sLine.Substring(iEquals + 1).Trim();
                if (sKey.Equals("Status", StringComparison.OrdinalIgnoreCase) ||
                    (!sKey.Equals("Firmware", StringComparison.OrdinalIgnoreCase) && !sKey.Equals("LastCleaning", StringComparison.OrdinalIgnoreCase) && !int.TryParse(sValue, out iNumber)))
                {
                    return ERROR_SYSTEM;
                }
                dictValues[sKey] = sValue;
            }

            if (Number(dictValues, "InUse") != 0)
            {
                return ERROR_PORT_IN_USE;
            }
            if (Number(dictValues, "Online") == 0)
            {
                return ERROR_PRINTER_OFFLINE;
            }
            return ERROR_SUCCESS;
        }

        private UInt32 ReadValues(Action<Dictionary<String, String>> actRead)
        {
            List<Status> listStatus;
            Dictionary<String, String> dictValues;
            UInt32 uiResult = ReadPrinter(out dictValues, out listStatus);
            if (uiResult == ERROR_SUCCESS)
            {
                actRead(dictValues);
            }
            return uiResult;
        }

        private UInt32 ReadNumber(String sKey, ref int iValue)
        {
            int iRead = 0;
            UInt32 uiResult = ReadValues(v => iRead = Number(v, sKey));
            if (uiResult == ERROR_SUCCESS)
            {
                iValue = iRead;
            }
            return uiResult;
        }

        /// <summary>
        /// Changes the file's lines while the printer answers; the lock keeps the polling thread and the
        /// cleaning worker from writing over each other.
        /// </summary>
        private UInt32 WritePrinter(Action<List<String>> actChange)
        {
            lock (m_oLock)
            {
                List<Status> listStatus;
                Dictionary<String, String> dictValues;
                UInt32 uiResult = ReadPrinter(out dictValues, out listStatus);
                if (uiResult == ERROR_SUCCESS)
                {
                    List<String> listLines = new List<String>(File.ReadAllLines(m_sPrinterFile));
                    actChange(listLines);
                    File.WriteAllLines(m_sPrinterFile, listLines.ToArray());
                }
                return uiResult;
            }
        }

        private static void SetValue(List<String> listLines, String sKey, String sValue)
        {
            int iIndex = listLines.FindIndex(sLine => sLine.Split('=')[0].Trim().Equals(sKey, StringComparison.OrdinalIgnoreCase));
            if (iIndex < 0)
            {
                listLines.Add(sKey + "=" + sValue);
            }
            else
            {
                listLines[iIndex] = sKey + "=" + sValue;
            }
        }

        /// <summary>
        /// A missing key reads as 0.
        /// </summary>
        private static int Number(Dictionary<String, String> dictValues, String sKey)
        {
            String sValue;
            return dictValues.TryGetValue(sKey, out sValue) ? int.Parse(sValue) : 0;
        }

        /// <summary>
        /// Parses "Status=TYPE CODE DESCRIPTION"; the code is decimal or 0x hexadecimal.
        /// </summary>
        private static bool ParseStatus(String sLine, out Status status)
        {
            status = new Status();
            String[] asParts = sLine.Split(new char[] { '=' }, 2);
            if (asParts.Length < 2 || !asParts[0].Trim().Equals("Status", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            asParts = asParts[1].Trim().Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (asParts.Length < 2 || !UInt32.TryParse(asParts[0], out status.iStatusType))
            {
                return false;
            }
            String sCode = asParts[1];
            bool bHex = sCode.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
            status.sErrorDescription = asParts.Length > 2 ? asParts[2] : "";
            return UInt32.TryParse(bHex ? sCode.Substring(2) : sCode, bHex ? System.Globalization.NumberStyles.HexNumber : System.Globalization.NumberStyles.Integer, null, out status.iStatusCode);
        }
        #endregion
    }
}
