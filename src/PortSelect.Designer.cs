namespace StatusMonitor
{
    partial class PortSelect
    {
        private System.Windows.Forms.GroupBox grpPrinter;
        private System.Windows.Forms.ComboBox cmbPrinterSelect;
        private System.Windows.Forms.ComboBox cmbLanguage;
        private System.Windows.Forms.GroupBox grpLanguage;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PortSelect));
            this.grpPrinter = new System.Windows.Forms.GroupBox();
            this.cmbPrinterSelect = new System.Windows.Forms.ComboBox();
            this.cmbLanguage = new System.Windows.Forms.ComboBox();
            this.grpLanguage = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.grpPrinter.SuspendLayout();
            this.grpLanguage.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpPrinter
            // 
            this.grpPrinter.AccessibleDescription = null;
            this.grpPrinter.AccessibleName = null;
            resources.ApplyResources(this.grpPrinter, "grpPrinter");
            this.grpPrinter.BackgroundImage = null;
            this.grpPrinter.Controls.Add(this.cmbPrinterSelect);
            this.grpPrinter.Font = null;
            this.grpPrinter.Name = "grpPrinter";
            this.grpPrinter.TabStop = false;
            // 
            // cmbPrinterSelect
            // 
            this.cmbPrinterSelect.AccessibleDescription = null;
            this.cmbPrinterSelect.AccessibleName = null;
            resources.ApplyResources(this.cmbPrinterSelect, "cmbPrinterSelect");
            this.cmbPrinterSelect.BackgroundImage = null;
            this.cmbPrinterSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPrinterSelect.Font = null;
            this.cmbPrinterSelect.FormattingEnabled = true;
            this.cmbPrinterSelect.Name = "cmbPrinterSelect";
            // 
            // cmbLanguage
            // 
            this.cmbLanguage.AccessibleDescription = null;
            this.cmbLanguage.AccessibleName = null;
            resources.ApplyResources(this.cmbLanguage, "cmbLanguage");
            this.cmbLanguage.BackgroundImage = null;
            this.cmbLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLanguage.Font = null;
            this.cmbLanguage.FormattingEnabled = true;
            this.cmbLanguage.Items.AddRange(new object[] {
            resources.GetString("cmbLanguage.Items"),
            resources.GetString("cmbLanguage.Items1"),
            resources.GetString("cmbLanguage.Items2"),
            resources.GetString("cmbLanguage.Items3"),
            resources.GetString("cmbLanguage.Items4")});
            this.cmbLanguage.Name = "cmbLanguage";
            this.cmbLanguage.SelectedIndexChanged += new System.EventHandler(this.cmbLanguage_SelectedIndexChanged);
            // 
            // grpLanguage
            // 
            this.grpLanguage.AccessibleDescription = null;
            this.grpLanguage.AccessibleName = null;
            resources.ApplyResources(this.grpLanguage, "grpLanguage");
            this.grpLanguage.BackgroundImage = null;
            this.grpLanguage.Controls.Add(this.cmbLanguage);
            this.grpLanguage.Font = null;
            this.grpLanguage.Name = "grpLanguage";
            this.grpLanguage.TabStop = false;
            // 
            // btnCancel
            // 
            this.btnCancel.AccessibleDescription = null;
            this.btnCancel.AccessibleName = null;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.BackgroundImage = null;
            this.btnCancel.Font = null;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.AccessibleDescription = null;
            this.btnOK.AccessibleName = null;
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.BackgroundImage = null;
            this.btnOK.Font = null;
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // PortSelect
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.grpPrinter);
            this.Controls.Add(this.grpLanguage);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PortSelect";
            this.Load += new System.EventHandler(this.PortSelect_Load);
            this.grpPrinter.ResumeLayout(false);
            this.grpLanguage.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
