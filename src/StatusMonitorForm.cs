/*
 * A Windows Forms window shows a printer's live state: status messages in a list, four ink gauges,
 * a maintenance-cartridge gauge and print-job figures, plus menus for cleaning, help, about and
 * exit. The constructor builds the controls, sets neutral starting values and points the public
 * delegate fields at UpdateAllPrinterStatusInfo, ConnectionFailure and
 * exitToolStripMenuItem_Click, so outside code can push updates or close the form. Load starts a
 * background thread running a PrinterPollingWorker built with this form. Ink and waste levels are
 * read from the shared Session state, not from the delegate arguments. Closing asks the worker to
 * stop and waits up to 7 seconds for its thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Management;
using System.Windows.Forms;

using QL_800SDK;
using QLSControls;

namespace StatusMonitor
{
    public class StatusMonitorForm : Form
    {
        /// <summary>
        /// Signature of a full status push: whether cleaning may be offered, job figures, the main
        /// status text, and the warning and error message lists.
        /// </summary>
        public delegate void PrinterStatusDelegate(bool bEnableCleaning, JobInformation jobInfo, string sMainStatus, List<string> listWarningStatuses, List<string> listErrorStatuses);
        public delegate void ConnectionFailureDelegate(ConnectionResult cResult);
        public delegate void StatusMonitorFormCloseDelegate(object sender, FormClosingEventArgs e);
        /// <summary>
        /// Assigned in the constructor; public so code holding the form can invoke the handlers.
        /// </summary>
        public PrinterStatusDelegate m_printerStatusDelegate;
        public ConnectionFailureDelegate m_connectionFailureDelegate;
        public StatusMonitorFormCloseDelegate m_statusMonitorFormCloseDelegate;

        /// <summary>
        /// Created in StatusMonitorForm_Load; OnClose calls into it and reads the thread, so
        /// closing relies on Load having run first.
        /// </summary>
        PrinterPollingWorker m_pollingWorker;
        System.Threading.Thread m_pollingThread;

        /// <summary>
        /// Shared by both unit conversions below.
        /// </summary>
        private const float MILLIMETERS_PER_INCH = 25.4f;
        /// <summary>
        /// Longest time OnClose keeps the hidden form waiting for the polling thread, 7000 ms.
        /// </summary>
        private const long POLL_DATA_TIMEOUT_MS = 7000;

        #region Auto-generated Windows Form Designer Component

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Texts, sizes and positions come from the form's resource file through ApplyResources;
        /// the image list keys 0 to 3 are information, fatal_error, error and warning, and the
        /// status list picks icons by these indexes.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatusMonitorForm));
            this.grpPrintStatus = new System.Windows.Forms.GroupBox();
            this.lvPrinterStatus = new System.Windows.Forms.ListView();
            this.colIcon = new System.Windows.Forms.ColumnHeader();
            this.imglstStatusIcons = new System.Windows.Forms.ImageList(this.components);
            this.btnCancelJob = new System.Windows.Forms.Button();
            this.grpInkLevel = new System.Windows.Forms.GroupBox();
            this.pbYellow = new QLSControls.ColoredProgressBar();
            this.pbMagenta = new QLSControls.ColoredProgressBar();
            this.pbCyan = new QLSControls.ColoredProgressBar();
            this.pbBlack = new QLSControls.ColoredProgressBar();
            this.lblMagentaTitle = new System.Windows.Forms.Label();
            this.lblYellowTitle = new System.Windows.Forms.Label();
            this.lblCyanTitle = new System.Windows.Forms.Label();
            this.lblBlackTitle = new System.Windows.Forms.Label();
            this.lblPrintSpeed = new System.Windows.Forms.Label();
            this.lblTotalLabelsPrinted = new System.Windows.Forms.Label();
            this.lblPrintSpeedTitle = new System.Windows.Forms.Label();
            this.lblTotalLabelsPrintedTitle = new System.Windows.Forms.Label();
            this.grpMaintenanceCartLevel = new System.Windows.Forms.GroupBox();
            this.pgMaintenanceCartLevel = new QLSControls.ColoredProgressBar();
            this.grpPrintJobStats = new System.Windows.Forms.GroupBox();
            this.lblTotalLinearDistancePrinted = new System.Windows.Forms.Label();
            this.lblTotalLinearDistancePrintedTitle = new System.Windows.Forms.Label();
            this.picBrand = new System.Windows.Forms.PictureBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.cleaningToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.heavyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.grpPrintStatus.SuspendLayout();
            this.grpInkLevel.SuspendLayout();
            this.grpMaintenanceCartLevel.SuspendLayout();
            this.grpPrintJobStats.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBrand)).BeginInit();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpPrintStatus
            // 
            this.grpPrintStatus.Controls.Add(this.lvPrinterStatus);
            resources.ApplyResources(this.grpPrintStatus, "grpPrintStatus");
            this.grpPrintStatus.Name = "grpPrintStatus";
            this.grpPrintStatus.TabStop = false;
            // 
            // lvPrinterStatus
            // 
            this.lvPrinterStatus.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colIcon});
            this.lvPrinterStatus.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            resources.ApplyResources(this.lvPrinterStatus, "lvPrinterStatus");
            this.lvPrinterStatus.Name = "lvPrinterStatus";
            this.lvPrinterStatus.SmallImageList = this.imglstStatusIcons;
            this.lvPrinterStatus.TabStop = false;
            this.lvPrinterStatus.UseCompatibleStateImageBehavior = false;
            this.lvPrinterStatus.View = System.Windows.Forms.View.Details;
            this.lvPrinterStatus.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.lvPrinterStatus_ItemSelectionChanged);
            // 
            // colIcon
            // 
            resources.ApplyResources(this.colIcon, "colIcon");
            // 
            // imglstStatusIcons
            // 
            this.imglstStatusIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imglstStatusIcons.ImageStream")));
            this.imglstStatusIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.imglstStatusIcons.Images.SetKeyName(0, "information.bmp");
            this.imglstStatusIcons.Images.SetKeyName(1, "fatal_error.bmp");
            this.imglstStatusIcons.Images.SetKeyName(2, "error.bmp");
            this.imglstStatusIcons.Images.SetKeyName(3, "warning.bmp");
            // 
            // btnCancelJob
            // 
            resources.ApplyResources(this.btnCancelJob, "btnCancelJob");
            this.btnCancelJob.Name = "btnCancelJob";
            this.btnCancelJob.UseVisualStyleBackColor = true;
            this.btnCancelJob.Click += new System.EventHandler(this.btnCancelJob_Click);
            // 
            // grpInkLevel
            // 
            this.grpInkLevel.Controls.Add(this.pbYellow);
            this.grpInkLevel.Controls.Add(this.pbMagenta);
            this.grpInkLevel.Controls.Add(this.pbCyan);
            this.grpInkLevel.Controls.Add(this.pbBlack);
            this.grpInkLevel.Controls.Add(this.lblMagentaTitle);
            this.grpInkLevel.Controls.Add(this.lblYellowTitle);
            this.grpInkLevel.Controls.Add(this.lblCyanTitle);
            this.grpInkLevel.Controls.Add(this.lblBlackTitle);
            resources.ApplyResources(this.grpInkLevel, "grpInkLevel");
            this.grpInkLevel.Name = "grpInkLevel";
            this.grpInkLevel.TabStop = false;
            // 
            // pbYellow
            // 
            this.pbYellow.BarColor = System.Drawing.Color.Yellow;
            resources.ApplyResources(this.pbYellow, "pbYellow");
            this.pbYellow.Name = "pbYellow";
            this.pbYellow.Orientation = QLSControls.ColoredProgressBar.OrientationType.Vertical;
            this.pbYellow.UnableToRead = false;
            // 
            // pbMagenta
            // 
            this.pbMagenta.BarColor = System.Drawing.Color.Magenta;
            resources.ApplyResources(this.pbMagenta, "pbMagenta");
            this.pbMagenta.Name = "pbMagenta";
            this.pbMagenta.Orientation = QLSControls.ColoredProgressBar.OrientationType.Vertical;
            this.pbMagenta.UnableToRead = false;
            // 
            // pbCyan
            // 
            this.pbCyan.BarColor = System.Drawing.Color.Cyan;
            resources.ApplyResources(this.pbCyan, "pbCyan");
            this.pbCyan.Name = "pbCyan";
            this.pbCyan.Orientation = QLSControls.ColoredProgressBar.OrientationType.Vertical;
            this.pbCyan.UnableToRead = false;
            // 
            // pbBlack
            // 
            this.pbBlack.BarColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.pbBlack, "pbBlack");
            this.pbBlack.Name = "pbBlack";
            this.pbBlack.Orientation = QLSControls.ColoredProgressBar.OrientationType.Vertical;
            this.pbBlack.UnableToRead = false;
            // 
            // lblMagentaTitle
            // 
            resources.ApplyResources(this.lblMagentaTitle, "lblMagentaTitle");
            this.lblMagentaTitle.Name = "lblMagentaTitle";
            // 
            // lblYellowTitle
            // 
            resources.ApplyResources(this.lblYellowTitle, "lblYellowTitle");
            this.lblYellowTitle.Name = "lblYellowTitle";
            // 
            // lblCyanTitle
            // 
            resources.ApplyResources(this.lblCyanTitle, "lblCyanTitle");
            this.lblCyanTitle.Name = "lblCyanTitle";
            // 
            // lblBlackTitle
            // 
            resources.ApplyResources(this.lblBlackTitle, "lblBlackTitle");
            this.lblBlackTitle.Name = "lblBlackTitle";
            // 
            // lblPrintSpeed
            // 
            resources.ApplyResources(this.lblPrintSpeed, "lblPrintSpeed");
            this.lblPrintSpeed.Name = "lblPrintSpeed";
            // 
            // lblTotalLabelsPrinted
            // 
            resources.ApplyResources(this.lblTotalLabelsPrinted, "lblTotalLabelsPrinted");
            this.lblTotalLabelsPrinted.Name = "lblTotalLabelsPrinted";
            // 
            // lblPrintSpeedTitle
            // 
            resources.ApplyResources(this.lblPrintSpeedTitle, "lblPrintSpeedTitle");
            this.lblPrintSpeedTitle.Name = "lblPrintSpeedTitle";
            // 
            // lblTotalLabelsPrintedTitle
            // 
            resources.ApplyResources(this.lblTotalLabelsPrintedTitle, "lblTotalLabelsPrintedTitle");
            this.lblTotalLabelsPrintedTitle.Name = "lblTotalLabelsPrintedTitle";
            // 
            // grpMaintenanceCartLevel
            // 
            this.grpMaintenanceCartLevel.Controls.Add(this.pgMaintenanceCartLevel);
            resources.ApplyResources(this.grpMaintenanceCartLevel, "grpMaintenanceCartLevel");
            this.grpMaintenanceCartLevel.Name = "grpMaintenanceCartLevel";
            this.grpMaintenanceCartLevel.TabStop = false;
            // 
            // pgMaintenanceCartLevel
            // 
            this.pgMaintenanceCartLevel.BarColor = System.Drawing.Color.BlueViolet;
            this.pgMaintenanceCartLevel.DisplayLevel = true;
            resources.ApplyResources(this.pgMaintenanceCartLevel, "pgMaintenanceCartLevel");
            this.pgMaintenanceCartLevel.Name = "pgMaintenanceCartLevel";
            this.pgMaintenanceCartLevel.UnableToRead = false;
            // 
            // grpPrintJobStats
            // 
            this.grpPrintJobStats.Controls.Add(this.lblTotalLinearDistancePrinted);
            this.grpPrintJobStats.Controls.Add(this.lblTotalLinearDistancePrintedTitle);
            this.grpPrintJobStats.Controls.Add(this.lblTotalLabelsPrintedTitle);
            this.grpPrintJobStats.Controls.Add(this.lblPrintSpeedTitle);
            this.grpPrintJobStats.Controls.Add(this.btnCancelJob);
            this.grpPrintJobStats.Controls.Add(this.lblTotalLabelsPrinted);
            this.grpPrintJobStats.Controls.Add(this.lblPrintSpeed);
            resources.ApplyResources(this.grpPrintJobStats, "grpPrintJobStats");
            this.grpPrintJobStats.Name = "grpPrintJobStats";
            this.grpPrintJobStats.TabStop = false;
            // 
            // lblTotalLinearDistancePrinted
            // 
            resources.ApplyResources(this.lblTotalLinearDistancePrinted, "lblTotalLinearDistancePrinted");
            this.lblTotalLinearDistancePrinted.Name = "lblTotalLinearDistancePrinted";
            this.lblTotalLinearDistancePrinted.Click += new System.EventHandler(this.lblTotalLinearDistancePrinted_Click);
            // 
            // lblTotalLinearDistancePrintedTitle
            // 
            resources.ApplyResources(this.lblTotalLinearDistancePrintedTitle, "lblTotalLinearDistancePrintedTitle");
            this.lblTotalLinearDistancePrintedTitle.Name = "lblTotalLinearDistancePrintedTitle";
            // 
            // picBrand
            // 
            this.picBrand.Image = StatusMonitorRes.LOGO__QL800;
            resources.ApplyResources(this.picBrand, "picBrand");
            this.picBrand.Name = "picBrand";
            this.picBrand.TabStop = false;
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = System.Drawing.SystemColors.Control;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cleaningToolStripMenuItem,
            this.helpToolStripMenuItem,
            this.exitToolStripMenuItem});
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Name = "menuStrip1";
            // 
            // cleaningToolStripMenuItem
            // 
            this.cleaningToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lightToolStripMenuItem,
            this.heavyToolStripMenuItem});
            this.cleaningToolStripMenuItem.Name = "cleaningToolStripMenuItem";
            resources.ApplyResources(this.cleaningToolStripMenuItem, "cleaningToolStripMenuItem");
            // 
            // lightToolStripMenuItem
            // 
            this.lightToolStripMenuItem.Name = "lightToolStripMenuItem";
            resources.ApplyResources(this.lightToolStripMenuItem, "lightToolStripMenuItem");
            this.lightToolStripMenuItem.Click += new System.EventHandler(this.lightToolStripMenuItem_Click);
            // 
            // heavyToolStripMenuItem
            // 
            this.heavyToolStripMenuItem.Name = "heavyToolStripMenuItem";
            resources.ApplyResources(this.heavyToolStripMenuItem, "heavyToolStripMenuItem");
            this.heavyToolStripMenuItem.Click += new System.EventHandler(this.heavyToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contentsToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
            // 
            // contentsToolStripMenuItem
            // 
            this.contentsToolStripMenuItem.Name = "contentsToolStripMenuItem";
            resources.ApplyResources(this.contentsToolStripMenuItem, "contentsToolStripMenuItem");
            this.contentsToolStripMenuItem.Click += new System.EventHandler(this.contentsToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // StatusMonitorForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.picBrand);
            this.Controls.Add(this.grpPrintJobStats);
            this.Controls.Add(this.grpMaintenanceCartLevel);
            this.Controls.Add(this.grpInkLevel);
            this.Controls.Add(this.grpPrintStatus);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.Name = "StatusMonitorForm";
            this.Load += new System.EventHandler(this.StatusMonitorForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClose);
            this.grpPrintStatus.ResumeLayout(false);
            this.grpInkLevel.ResumeLayout(false);
            this.grpMaintenanceCartLevel.ResumeLayout(false);
            this.grpPrintJobStats.ResumeLayout(false);
            this.grpPrintJobStats.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBrand)).EndInit();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.GroupBox grpPrintStatus;
        private System.Windows.Forms.Label lblPrintSpeedTitle;
        private System.Windows.Forms.Label lblTotalLabelsPrintedTitle;
        private System.Windows.Forms.Label lblPrintSpeed;
        private System.Windows.Forms.Label lblTotalLabelsPrinted;
        private System.Windows.Forms.GroupBox grpInkLevel;
        private System.Windows.Forms.Button btnCancelJob;
        private System.Windows.Forms.GroupBox grpMaintenanceCartLevel;
        private System.Windows.Forms.GroupBox grpPrintJobStats;
        private System.Windows.Forms.Label lblYellowTitle;
        private System.Windows.Forms.Label lblCyanTitle;
        private System.Windows.Forms.Label lblBlackTitle;
        private System.Windows.Forms.Label lblMagentaTitle;
        private System.Windows.Forms.PictureBox picBrand;
        private QLSControls.ColoredProgressBar pbBlack;
        private QLSControls.ColoredProgressBar pbYellow;
        private QLSControls.ColoredProgressBar pbMagenta;
        private QLSControls.ColoredProgressBar pbCyan;
        private QLSControls.ColoredProgressBar pgMaintenanceCartLevel;
        private System.Windows.Forms.ListView lvPrinterStatus;
        private System.Windows.Forms.ColumnHeader colIcon;
        private System.Windows.Forms.ImageList imglstStatusIcons;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem cleaningToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem lightToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem heavyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem contentsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.Label lblTotalLinearDistancePrintedTitle;
        private System.Windows.Forms.Label lblTotalLinearDistancePrinted;

        #endregion

        #region Form Initializations
        /// <summary>
        /// InitializeComponent must run first because every Initialize call below writes to
        /// controls it creates; the title bar and the first list entry also read Session.printer,
        /// so it must be set before the form is built.
        /// </summary>
        public StatusMonitorForm()
        {
            InitializeComponent();
            
            InitializeTitleBar();
            InitializeInkLevels();
            InitializeMaintenanceCartridgeLevel();
            InitializeJobStatus();
            InitializePrinterStatus();

            // Cleaning stays disabled until a status update reports that it may be enabled.
            ToggleCleaningMenu(false);

            m_printerStatusDelegate = UpdateAllPrinterStatusInfo;
            m_connectionFailureDelegate = ConnectionFailure;
            // Routing the close delegate to the Exit handler makes an outside close request go
            // through Close and therefore through OnClose.
            m_statusMonitorFormCloseDelegate = exitToolStripMenuItem_Click;

        }

        #region Main Form
        public void InitializeTitleBar()
        {
            // The resource string is a format pattern and the printer name fills its placeholder.
            this.Text = string.Format(StatusMonitorRes.IDS_STATUS_MONITOR_TITLEBAR, Session.printer.Name);
        }

        private void lvPrinterStatus_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
                                   
            // Any item the user selects is deselected at once, so the list works as a display
            // only.
            if (e.IsSelected)
            {
                // That'll stop it...
                e.Item.Selected = false;
            }
        }

        #endregion

        #region Print Job Status
        private void InitializeJobStatus()
        {
            this.lblTotalLabelsPrinted.Text = StatusMonitorRes.IDS_BLANK_VALUE;
            this.lblPrintSpeed.Text = StatusMonitorRes.IDS_BLANK_VALUE;
            this.lblTotalLinearDistancePrinted.Text = StatusMonitorRes.IDS_BLANK_VALUE;
        }

        /// <summary>
        /// A speed of -1 is treated as no job running: the last job total and the lifetime distance
        /// are shown and speed is blanked. Otherwise the live printed count and speed are shown.
        /// For example, a distance of 10 inches shows as 254 mm followed by (10 in), using the unit
        /// strings from resources.
        /// </summary>
        private void UpdatePrintJobStatus(JobInformation jobInfo)
        {
            if (jobInfo.iSpeed == -1)
            {
                // A last total of -1 means there is no count to show, so the placeholder is used.
                if (jobInfo.iLastTotal == -1)
                {
                    this.lblTotalLabelsPrinted.Text = StatusMonitorRes.IDS_BLANK_VALUE;
                }
                else
                {
                    this.lblTotalLabelsPrinted.Text = jobInfo.iLastTotal.ToString();
                }

                // Zero or negative distance counts as unknown and shows the placeholder instead of
                // 0 mm.
                if (jobInfo.iTotalPrintedDistanceInches <= 0) 
                {
                    this.lblTotalLinearDistancePrinted.Text = StatusMonitorRes.IDS_BLANK_VALUE;
                }
                else
                {
                    this.lblTotalLinearDistancePrinted.Text = ConvertPrintDistanceToMM(jobInfo.iTotalPrintedDistanceInches) + " " + StatusMonitorRes.IDS_MM +
                        " (" + jobInfo.iTotalPrintedDistanceInches + " " + StatusMonitorRes.IDS_IN + ")";
                }
                this.lblPrintSpeed.Text = StatusMonitorRes.IDS_BLANK_VALUE;
                return;
            }

            if (jobInfo.iTotalPrintedDistanceInches <= 0)
            {
                this.lblTotalLinearDistancePrinted.Text = StatusMonitorRes.IDS_BLANK_VALUE;
            }
            else
            {
                this.lblTotalLinearDistancePrinted.Text = ConvertPrintDistanceToMM(jobInfo.iTotalPrintedDistanceInches) + " " + StatusMonitorRes.IDS_MM +
                    " (" + jobInfo.iTotalPrintedDistanceInches + " " + StatusMonitorRes.IDS_IN + ")";
            }
            
            lblTotalLabelsPrinted.Text = jobInfo.iPrinted.ToString();
            this.lblPrintSpeed.Text = ConvertPrintSpeedToMMPerSecond(jobInfo.iSpeed) + " " + StatusMonitorRes.IDS_MM_PER_SEC +
                " (" + jobInfo.iSpeed + " " + StatusMonitorRes.IDS_IN_PER_SEC + ")";
            
        }
        #endregion

        #region Ink Levels
        private void InitializeInkLevels()
        {
            pbBlack.Value = 0;
            pbCyan.Value = 0;
            pbMagenta.Value = 0;
            pbYellow.Value = 0;
        }

        /// <summary>
        /// Each colour is handled the same way: a percentage from 0 to 100 enables the gauge and
        /// shows the value; anything outside that range, such as -1, disables the gauge and sets it
        /// to 0.
        /// </summary>
        private void UpdateInkLevels()
        {
            if (Session.structInkStatus.ikBlack.iPercentRemaining >= 0 && Session.structInkStatus.ikBlack.iPercentRemaining <= 100)
            {
                pbBlack.Enabled = true;
                pbBlack.Value = Session.structInkStatus.ikBlack.iPercentRemaining;
            }
            else
            {
                pbBlack.Enabled = false;
                pbBlack.Value = 0;
            }
            if (Session.structInkStatus.ikCyan.iPercentRemaining >= 0 && Session.structInkStatus.ikCyan.iPercentRemaining <= 100)
            {
                pbCyan.Enabled = true;
                pbCyan.Value = Session.structInkStatus.ikCyan.iPercentRemaining;
            }
            else
            {
                pbCyan.Enabled = false;
                pbCyan.Value = 0;
            }
            if (Session.structInkStatus.ikMagenta.iPercentRemaining >= 0 && Session.structInkStatus.ikMagenta.iPercentRemaining <= 100)
            {
                pbMagenta.Enabled = true;
                pbMagenta.Value = Session.structInkStatus.ikMagenta.iPercentRemaining;
            }
            else
            {
                pbMagenta.Enabled = false;
                pbMagenta.Value = 0;
            }
            if (Session.structInkStatus.ikYellow.iPercentRemaining >= 0 && Session.structInkStatus.ikYellow.iPercentRemaining <= 100)
            {
                pbYellow.Enabled = true;
                pbYellow.Value = Session.structInkStatus.ikYellow.iPercentRemaining;
            }
            else
            {
                pbYellow.Enabled = false;
                pbYellow.Value = 0;
            }
        }
        #endregion
        
        #region Maintenance Cartridge Level
        private void InitializeMaintenanceCartridgeLevel()
        {
            pgMaintenanceCartLevel.Value = 0;
        }

        private void UpdateMaintenanceCartridgeLevel()
        {
            // Unlike the ink gauges, the waste level is assigned straight from Session with no
            // range test.
            pgMaintenanceCartLevel.Value = Session.iWasteInkContainerLevel;
        }
        #endregion

        private void InitializePrinterStatus()
        {
            // Set the DoubleBuffered property on the list view object to true using reflection.
            Type tControl = typeof(Control);
            // DoubleBuffered is protected on Control, so reflection is the way to set it on a
            // ListView instance; buffering reduces flicker when items are rewritten on every poll.
            System.Reflection.PropertyInfo pControl = tControl.GetProperty("DoubleBuffered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            pControl.SetValue(lvPrinterStatus, true, null);

            lvPrinterStatus.Items.Clear();
            // Icon 0 is the information image; this entry stays until the first status update or
            // connection failure replaces it.
            lvPrinterStatus.Items.Add(new ListViewItem(StatusMonitorRes.IDS_ATTEMPTING_TO_CONNECT_TO + @" '" +
                Session.printer.Name + "'...", 0));
            
        }

        /// <summary>
        /// Writes the item at writeindex, appending when writeindex equals the item count and
        /// overwriting otherwise, then advances the index. Updating in place rather than clearing
        /// avoids the list blanking between polls. Callers must keep writeindex between 0 and the
        /// current count.
        /// </summary>
        private void ReplaceInList(ListViewItem item, ref int writeindex)
        {
            int count = lvPrinterStatus.Items.Count;

            if (writeindex == count)
                lvPrinterStatus.Items.Add(item);
            else
                lvPrinterStatus.Items[writeindex] = item;

            writeindex++;
        }

        /// <summary>
        /// Drops the stale tail left from a longer previous update. Removal is always at writeindex
        /// because each removal shifts the rest down; for example 5 items with writeindex 2 removes
        /// at index 2 three times, leaving 2 items.
        /// </summary>
        private void EndReplaceInList(int writeindex)
        {
            int count = lvPrinterStatus.Items.Count;
            for (int jj = writeindex; jj < count; jj++)
            {
                lvPrinterStatus.Items.RemoveAt(writeindex);
            }
        }

        /// <summary>
        /// Rebuilds the list in the order main status, errors, then warnings, skipping null or
        /// empty strings, and reuses existing rows through ReplaceInList. Both lists must be
        /// non-null, since foreach over null throws. BeginUpdate and EndUpdate hold repainting
        /// until the whole set is written.
        /// </summary>
        private void UpdatePrinterStatus(string sMainStatus, List<string> listWarningStatuses, List<string> listErrorStatuses)
        {
            bool nothingChanged = true;
            int writeindex = 0;
            lvPrinterStatus.BeginUpdate();
            if (!IsInErrorState())
            {
                if (!string.IsNullOrEmpty(sMainStatus))
                {
                    nothingChanged = false;
                    ListViewItem item = new ListViewItem(sMainStatus, 0);
                    ReplaceInList(item, ref writeindex);
                }
            }
            else
            {
                if (IsJobPausedState())
                {
                    nothingChanged = false;
                    ListViewItem item = new ListViewItem(StatusMonitorRes.IDS_PAUSED_ERROR, 0);
                    ReplaceInList(item, ref writeindex);
                }
            }

            // Error rows use image index 1, warning rows index 3.
            foreach (string sError in listErrorStatuses)
            {
                if (!string.IsNullOrEmpty(sError))
                {
                    nothingChanged = false;
                    ListViewItem item = new ListViewItem(sError, 1); // Errors, set the index to the error icon which is 1;
                    ReplaceInList(item, ref writeindex);
                }
            }

            foreach (string sWarning in listWarningStatuses)
            {
                if (!string.IsNullOrEmpty(sWarning))
                {
                    nothingChanged = false;
                    ListViewItem item = new ListViewItem(sWarning, 3); //3 is the warning icon
                    ReplaceInList(item, ref writeindex);
                }
            }

            //printer was polled but not really anything to report.
            if (nothingChanged && !IsInErrorState())
            {
                // Reached only when no row was written at all, so the list never ends up empty
                // after a poll; the printer-in-use text is shown with image index 1.
                ListViewItem item = new ListViewItem(StatusMonitorRes.IDS_PRINTER_IN_USE, 1);
                ReplaceInList(item, ref writeindex);
            }
            // Must follow all writes so rows beyond writeindex from the previous update are
            // removed.
            EndReplaceInList(writeindex);
            lvPrinterStatus.EndUpdate();
        }

        /// <summary>
        /// Always disables cleaning first. For the four listed failures the list is replaced by one
        /// message with image index 1; any other non-success value leaves the list as is. On every
        /// non-success result the gauges and job labels go back to their start values, while
        /// ConnectionSuccess only disables the cleaning menu.
        /// </summary>
        private void ConnectionFailure(ConnectionResult cResult)
        {
            ToggleCleaningMenu(false);

            if (cResult != ConnectionResult.ConnectionSuccess)
            {
                //Any time there is a connection fail we show connecting failed status and print job status is set to defaults
                switch (cResult)
                {
                    case ConnectionResult.MissingPrinterOrPortInfo:
                        this.lvPrinterStatus.Items.Clear();
                        this.lvPrinterStatus.Items.Add(new ListViewItem(StatusMonitorRes.IDS_UNABLE_TO_CONNECT_MISSING_PORT, 1)); //Errors, set the index to the error icon which is 1
                        break;
                    case ConnectionResult.UnableToConnect:
                        this.lvPrinterStatus.Items.Clear();
                        this.lvPrinterStatus.Items.Add(new ListViewItem(StatusMonitorRes.IDS_UNABLE_TO_CONNECT_TO_PRINTER + @" '" +
                            Session.printer.Name + "'", 1)); //Errors, set the index to the error icon which is 1
                        break;
                    case ConnectionResult.ErrorTryingToConnect:
                        this.lvPrinterStatus.Items.Clear();
                        this.lvPrinterStatus.Items.Add(new ListViewItem(StatusMonitorRes.IDS_ERROR_OCCURED_CONNECTING_TO_PRINTER +
                            @" '" + Session.printer.Name + "'", 1)); //Errors, set the index to the error icon which is 1
                        break;
                    case ConnectionResult.PrinterInUse:
                        this.lvPrinterStatus.Items.Clear();
                        this.lvPrinterStatus.Items.Add(new ListViewItem(StatusMonitorRes.IDS_PRINTER_IN_USE, 1)); //Errors, set the index to the error icon which is 1
                        break;
                }
                InitializeInkLevels();
                InitializeMaintenanceCartridgeLevel();
                InitializeJobStatus();
            }
        }

        private void UpdateAllPrinterStatusInfo(bool bEnableCleaning, JobInformation jobInfo, string sMainStatus, List<string> listWarningStatuses, List<string> listErrorStatuses)
        {
            // Cleaning is offered only when the caller allows it and Session reports no cleaning
            // running, which blocks starting a second cleaning while one runs.
            ToggleCleaningMenu(bEnableCleaning && !Session.bCleaningActive);
            UpdatePrinterStatus(sMainStatus, listWarningStatuses, listErrorStatuses);
            UpdatePrintJobStatus(jobInfo);
            UpdateInkLevels();
            UpdateMaintenanceCartridgeLevel();
        }

        private bool IsInErrorState()
        {
            return false;
        }

        private bool IsJobPausedState()
        {
            return false;
        }

        #region Unit Conversions
        /// <summary>
        /// Converts inches per second to millimetres per second rounded to the nearest 10. For
        /// example, 4 in/s gives 101.6, plus 5 is 106.6, minus the remainder 6.6 leaves 100.
        /// </summary>
        private uint ConvertPrintSpeedToMMPerSecond(float fPrintSpeed)
        {
            float fMilimeters = fPrintSpeed * MILLIMETERS_PER_INCH;

            // Add 5 to round to the nearest 10
            fMilimeters += 5f;
            // Round down.  
            fMilimeters = fMilimeters - (fMilimeters % 10);
            return (uint)fMilimeters;
        }

        /// <summary>
        /// Truncates rather than rounds: 3.9 inches is 99.06 mm and returns 99.
        /// </summary>
        private uint ConvertPrintDistanceToMM(float fDistInches)
        {
            float fMilimeters = fDistInches * MILLIMETERS_PER_INCH;
            return (uint)fMilimeters;
        }

        #endregion
        #endregion

        #region Events
        private void StatusMonitorForm_Load(object sender, EventArgs e)
        {
            //create polling worker object (doesnt really do stuff)
            m_pollingWorker = new PrinterPollingWorker(this);

            //create background thread threads and start those thread
            m_pollingThread = new Thread(new ThreadStart(m_pollingWorker.DoWork));
            // As a background thread it does not keep the process alive once the form's message
            // loop ends.
            m_pollingThread.IsBackground = true;
            m_pollingThread.Start();

        }

        private void btnCancelJob_Click(object sender, EventArgs e)
        {
            // Runs the cancel or paper-path-clear command on a BackgroundWorkerFunctions worker
            // with no argument, keeping the UI thread free.
            BackgroundWorkerFunctions.CreateAndRunWorker(new DoWorkEventHandler(BackgroundWorkerFunctions.bw_CancelJob_or_ClearPaperPathError), null);
        }

        /// <summary>
        /// If the polling work has not finished, the worker is asked to stop and the form is hidden
        /// at once. The loop then pumps Windows messages so the UI thread keeps handling events
        /// while waiting, and ends when the thread dies, Session reports the work completed, or 7
        /// seconds pass. The close is never cancelled either way.
        /// </summary>
        private void OnClose(object sender, FormClosingEventArgs e)
        {
            if (!Session.bDoWorkCompleted)
            {
                m_pollingWorker.RequestStop();
                this.Visible = false;

                //give printer polling thread time to wrap up (but we're not going to wait forever...)
                System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
                stopWatch.Start();
                while (m_pollingThread.IsAlive && !Session.bDoWorkCompleted && (stopWatch.ElapsedMilliseconds < POLL_DATA_TIMEOUT_MS))
                {
                    Application.DoEvents();
                }
                stopWatch.Stop();
            }
        }

        private void lblTotalLinearDistancePrinted_Click(object sender, EventArgs e)
        {
        }

        #endregion

        #region Menu stuffs
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, so exiting from the menu or through the close delegate
            // runs OnClose.
            Close();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The version text comes from Session.sMaintenanceVersion, appended after the resource
            // label.
            MessageBox.Show(StatusMonitorRes.IDS_STATUS_MONITOR_TITLE + "\n\n\t" + StatusMonitorRes.IDS_VERSION + Session.sMaintenanceVersion, StatusMonitorRes.IDS_STATUS_MONITOR_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// The parent Cleaning menu and both of its items are switched together so no item stays
        /// clickable under a disabled parent.
        /// </summary>
        private void ToggleCleaningMenu(bool bEnable)
        {
            this.lightToolStripMenuItem.Enabled = bEnable;
            this.heavyToolStripMenuItem.Enabled = bEnable;
            this.cleaningToolStripMenuItem.Enabled = bEnable;
        }

        private void contentsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the status-monitor topic inside the help file named in resources.
            Help.ShowHelp(this, StatusMonitorRes.IDS_HELPFILENAME, HelpNavigator.Topic, @"topics/concept-using_the_status_monitor.html");
            return;
        }

        private void lightToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Light cleaning passes the quick maintenance script to the shared start-cleaning
            // worker; heavy cleaning passes the full script.
            Object parameter = QL_800SDK.MaintenanceScript.MSCleanQuick;

            BackgroundWorkerFunctions.CreateAndRunWorker(new DoWorkEventHandler(BackgroundWorkerFunctions.bw_StartCleaning), parameter);
        }

        private void heavyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Object parameter = QL_800SDK.MaintenanceScript.MSCleanFull;
            BackgroundWorkerFunctions.CreateAndRunWorker(new DoWorkEventHandler(BackgroundWorkerFunctions.bw_StartCleaning), parameter);
        }
        #endregion
    }
}
