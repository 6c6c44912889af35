/*
 * A dialog that lists installed printers with one fixed driver name through a WMI query and lets
 * the user pick one of them and a UI language. On OK it stores the chosen printer name and its
 * port, found by a second query, in Session.printer. Picking a language sets the thread cultures,
 * reloads the localized texts and updates Session.eLanguage. m_bIgnoreEvents suppresses the
 * SelectedIndexChanged events raised while ReloadStrings rebuilds the language list. Load cancels
 * the dialog when no matching printer is found or the query throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

namespace StatusMonitor
{
    public partial class PortSelect : Form
    {
        /// <summary>
        /// Set while ReloadStrings rebuilds the language list, so that the SelectedIndexChanged
        /// events it raises do not rerun the culture switch and reload recursively.
        /// </summary>
        private bool m_bIgnoreEvents;

        public PortSelect()
        {
            this.InitializeComponent();

            this.m_bIgnoreEvents = false;

            // The handler is already attached, so setting SelectedIndex here raises
            // SelectedIndexChanged and applies the culture and localized texts during
            // construction. Combo positions 0 to 4 must match the order of the resource items; any
            // other language leaves the combo at -1 with no selection.
            switch (Session.eLanguage)
            {
                case LANGUAGE.ENGLISH:
                    this.cmbLanguage.SelectedIndex = 0;
                    break;
                case LANGUAGE.SPANISH:
                    this.cmbLanguage.SelectedIndex = 1;
                    break;
                case LANGUAGE.CHINESE:
                    this.cmbLanguage.SelectedIndex = 2;
                    break;
                case LANGUAGE.FRENCH:
                    this.cmbLanguage.SelectedIndex = 3;
                    break;
                case LANGUAGE.GERMAN:
                    this.cmbLanguage.SelectedIndex = 4;
                    break;
                default:
                    break;
            }
        }

        private void PortSelect_Load(object sender, EventArgs e)
        {
            try
            {
                ManagementScope scope = new ManagementScope(ManagementPath.DefaultPath);
                scope.Connect();
                SelectQuery query = new SelectQuery();
                // Only printers whose driver name equals this fixed value are listed;
                // GetPrinterPortName uses the same filter.
                query.QueryString = "Select * from win32_Printer where DriverName='FenmeNo QL-800'";
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(

                    scope, query))
                using (ManagementObjectCollection coll = searcher.Get())
                if (coll.Count >= 1)
                {
                    foreach (ManagementObject obj in coll)
                    using (obj)
                    {
                        // DeviceID serves as the printer name, and btnOK_Click later looks up the
                        // port by this same value.
                        this.cmbPrinterSelect.Items.Add(obj["DeviceID"].ToString());
                    }
                    this.cmbPrinterSelect.SelectedIndex = 0;
                }
                else
                {
                    MessageBox.Show(StatusMonitorRes.IDS_NO_PRINTER_INSTALLED,
                                           StatusMonitorRes.IDS_STATUS_MONITOR_TITLE,
                                           MessageBoxButtons.OK,
                                           MessageBoxIcon.Error);

                    // Setting DialogResult to Cancel during Load ends the modal dialog, so the
                    // caller sees Cancel when nothing matches or the query throws.
                    this.btnCancel_Click(null, null);
                }
            }
            catch (Exception)
            {
                MessageBox.Show(StatusMonitorRes.IDS_NO_PRINTER_INSTALLED,
                                           StatusMonitorRes.IDS_STATUS_MONITOR_TITLE,
                                           MessageBoxButtons.OK,
                                           MessageBoxIcon.Error);
                this.btnCancel_Click(null, null);
            }
        }

        private void cmbLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.m_bIgnoreEvents)
                return;

            string sCulture;
            LANGUAGE eLanguage;

            // Indexes 0 and -1 both fall to the default, English; for example, index 3 gives fr-FR
            // and FRENCH.
            switch (this.cmbLanguage.SelectedIndex)
            {
                case 1:
                    sCulture = "es-ES";
                    eLanguage = LANGUAGE.SPANISH;
                    break;
                case 2:
                    sCulture = "zh-CN";
                    eLanguage = LANGUAGE.CHINESE;
                    break;
                case 3:
                    sCulture = "fr-FR";
                    eLanguage = LANGUAGE.FRENCH;
                    break;
                case 4:
                    sCulture = "de-DE";
                    eLanguage = LANGUAGE.GERMAN;
                    break;
                default:
                    sCulture = "en-US";
                    eLanguage = LANGUAGE.ENGLISH;
                    break;
            }

            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(sCulture);
            // ReloadStrings reads resources through CurrentUICulture, so both cultures must be set
            // before it runs.
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;

            this.ReloadStrings();

            if (eLanguage != Session.eLanguage)
            {
                Session.eLanguage = eLanguage;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The name comes from the selected DeviceID; PortName is an empty string when the
            // lookup finds no match or fails.
            Session.printer.Name = this.cmbPrinterSelect.SelectedItem.ToString().Trim();
            Session.printer.PortName = GetPrinterPortName(Session.printer.Name);

            this.DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void ReloadStrings()
        {
            this.m_bIgnoreEvents = true;

            // A fresh resource manager resolves strings for the culture just set on the thread.
            ResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PortSelect));

            // Saved because Items.Clear drops the selection; restoring it afterwards keeps the
            // user's choice in the rebuilt list.
            int iLanguageIndex = this.cmbLanguage.SelectedIndex;
            this.grpLanguage.Text = resources.GetString("grpLanguage.Text");
            this.grpPrinter.Text = resources.GetString("grpPrinter.Text");
            this.btnCancel.Text = resources.GetString("btnCancel.Text");
            this.btnOK.Text = resources.GetString("btnOK.Text");
            this.cmbLanguage.Items.Clear();
            this.cmbLanguage.Items.AddRange(new object[] {
            resources.GetString("cmbLanguage.Items"),
            resources.GetString("cmbLanguage.Items1"),
            resources.GetString("cmbLanguage.Items2"),
            resources.GetString("cmbLanguage.Items3"),
            resources.GetString("cmbLanguage.Items4")});
            this.cmbLanguage.SelectedIndex = iLanguageIndex;

            // Pending window messages run while events are still ignored, before the guard is
            // cleared.
            Application.DoEvents();

            this.m_bIgnoreEvents = false;
        }

        private static string GetPrinterPortName(string sPrinterName)
        {
            try
            {
                ManagementScope scope = new ManagementScope(ManagementPath.DefaultPath);
                scope.Connect();
                SelectQuery query = new SelectQuery();
                query.QueryString = "Select * from win32_Printer where DriverName='FenmeNo QL-800'";
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(

                    scope, query))
                using (ManagementObjectCollection coll = searcher.Get())
                foreach (ManagementObject obj in coll)
                using (obj)
                {
                    // The comparison ignores case, so "ql printer" matches a DeviceID of "QL
                    // Printer"; the first match returns its port.
                    if (String.Compare(sPrinterName, obj["DeviceID"].ToString(), true) == 0)
                    {
                        return obj["PortName"].ToString();
                    }
                }
            }
            catch
            {
                MessageBox.Show(StatusMonitorRes.IDS_ERROR_CONNECT);
            }
            // Reached when no DeviceID matches or the query throws; the caller then gets an empty
            // port name.
            return "";
        }
    }
}
