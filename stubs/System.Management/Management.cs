// Stand-in for WMI's System.Management: only the members PortSelect uses. A win32_Printer query is answered
// from CUPS through libcups: DeviceID is the queue's name, PortName its device URI, DriverName its make and model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementPath
    {
        public static ManagementPath DefaultPath
        {
            get { return new ManagementPath(); }
        }
    }

    /// <summary>
    /// The local machine; CUPS_SERVER picks the spooler that libcups asks.
    /// </summary>
    public class ManagementScope
    {
        public ManagementScope(ManagementPath path)
        {
        }

        /// <summary>
        /// Connect does nothing in this stub, whereas WMI's opens a connection to the scope's
        /// namespace.
        /// </summary>
        public void Connect()
        {
        }
    }

    public class SelectQuery
    {
        public string QueryString { get; set; }
    }

    public class ManagementObject : Component
    {
        private readonly Dictionary<string, object> m_dictProperties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string sPropertyName]
        {
            // An unknown property name throws KeyNotFoundException here, whereas WMI throws
            // ManagementException.
            get { return m_dictProperties[sPropertyName]; }
            internal set { m_dictProperties[sPropertyName] = value; }
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> m_listObjects;

        internal ManagementObjectCollection(List<ManagementObject> listObjects)
        {
            m_listObjects = listObjects;
        }

        public int Count
        {
            get { return m_listObjects.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_listObjects.GetEnumerator();
        }

        /// <summary>
        /// Holds nothing native: Get frees libcups's list before it returns.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Runs "Select * from win32_Printer [where Property='value']" against the CUPS queues.
    /// </summary>
    public class ManagementObjectSearcher : Component
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct CupsDest
        {
            public IntPtr pName;
            public IntPtr pInstance;
            public int iIsDefault;
            public int iNumOptions;
            public IntPtr pOptions;
        }

        [DllImport("libcups.so.2")]
        private static extern int cupsGetDests(out IntPtr pDests);

        [DllImport("libcups.so.2")]
        private static extern IntPtr cupsGetOption(string sName, int iNumOptions, IntPtr pOptions);

        [DllImport("libcups.so.2")]
        private static extern void cupsFreeDests(int iNumDests, IntPtr pDests);

        private readonly SelectQuery m_query;

        /// <summary>
        /// The scope is ignored: the search always goes to whichever spooler libcups reaches.
        /// </summary>
        public ManagementObjectSearcher(ManagementScope scope, SelectQuery query)
        {
            m_query = query;
        }

        public ManagementObjectCollection Get()
        {
            // Only this one query shape is understood: a plain select with at most one equality
            // test. WMI accepts full WQL.
            Match match = Regex.Match(m_query.QueryString, @"^\s*select\s+\*\s+from\s+win32_Printer(?:\s+where\s+(\w+)\s*=\s*'([^']*)')?\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new ManagementException("Invalid query: " + m_query.QueryString);
            }

            List<ManagementObject> listPrinters = new List<ManagementObject>();
            IntPtr pDests;
            int iNumDests = cupsGetDests(out pDests);
            try
            {
                for (int i = 0; i < iNumDests; i++)
                {
                    CupsDest dest = (CupsDest)Marshal.PtrToStructure(pDests + i * Marshal.SizeOf(typeof(CupsDest)), typeof(CupsDest));
                    ManagementObject printer = new ManagementObject();
                    printer["DeviceID"] = Marshal.PtrToStringAnsi(dest.pName);
                    printer["PortName"] = Marshal.PtrToStringAnsi(cupsGetOption("device-uri", dest.iNumOptions, dest.pOptions)) ?? "";
                    printer["DriverName"] = Marshal.PtrToStringAnsi(cupsGetOption("printer-make-and-model", dest.iNumOptions, dest.pOptions)) ?? "";

                    if (!match.Groups[1].Success || String.Equals(printer[match.Groups[1].Value] as string, match.Groups[2].Value, StringComparison.OrdinalIgnoreCase))
                    {
                        listPrinters.Add(printer);
                    }
                }
            }
            finally
            {
                cupsFreeDests(iNumDests, pDests);
            }
            return new ManagementObjectCollection(listPrinters);
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string sMessage) : base(sMessage)
        {
        }
    }
}
