/*
 * Shows a dialog for choosing one of three DPI modes, shows the choice currently in effect when it
 * loads, and stores the new choice when the user saves. On load it reads three sources in order: a
 * machine policy registry key, then the settings stub when the platform feature check passes, then
 * the current-user registry key. It checks the radio button for the highest-priority value found.
 * A machine value locks the controls and shows the warning. On save it maps the checked button to
 * a DPI value, writes it through the stub when the feature check passes, tries the current-user
 * registry write, and closes.
 */
#region using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrandingHelperUI;
using PrefPanel.Properties;
using Settings;

#endregion using directives

namespace PrefPanel
{
    public class DPISettingsOptionForm : Form
    {
        private IContainer components;
        private Label label1;
        private RadioButton radioButtonYes;
        private Panel panel1;
        private Button btnSave;
        private Button btnCancel;
        private Label warningLabel;
        private PictureBox pictureBox1;
        private RadioButton radioButtonNo;
        private RadioButton radioButtonOSResolution;

        /// <summary>
        /// Defaults to a CtxSettingsStub and can be replaced through SetCtxSettingsStub; both load
        /// and save go through whatever instance is held here.
        /// </summary>
        IGalretiaSettingsStub _ctxSettingsStub = new CtxSettingsStub();

        public DPISettingsOptionForm()
        {
            InitializeComponent();

            //checking if the high contrast is set true in the operating system
            if (SystemInformation.HighContrast)
            {
                //applying the system theme color instead of custom theme color defined in the code.
                label1.ForeColor = SystemColors.WindowText;
                warningLabel.ForeColor = SystemColors.WindowText;
                radioButtonYes.ForeColor = SystemColors.WindowText;
                radioButtonNo.ForeColor = SystemColors.WindowText;
                radioButtonOSResolution.ForeColor = SystemColors.WindowText;
                panel1.BackColor = SystemColors.Window;
            }
        }

        /// <summary>
        /// This function is used to enable btnsave when radio button is checked
        /// </summary>
        private void radioButtonYes_CheckedChanged(object sender, EventArgs e)
        {
            // Setting Checked from code in RadiogroupSetDPI also raises this event, and so does
            // unchecking a button; that is why Form1_Load disables Save again at its end.
            btnSave.Enabled = true;
        }

        private void radioButtonNo_CheckedChanged(object sender, EventArgs e)
        {
            btnSave.Enabled = true;
        }

        private void radioButtonOSResolution_CheckedChanged(object sender, EventArgs e)
        {
            btnSave.Enabled = true;
        }

        /// <summary>
        /// This function is used to close the form when cancel button is pressed
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// INTERNAL FOR TESTING
        /// Set the Settings Interface to use.
        /// </summary>
        /// <param name="ctxSettingsStub"></param>
        public void SetCtxSettingsStub(IGalretiaSettingsStub ctxSettingsStub)
        {
            // Call this before the form loads, or Form1_Load will already have read from the
            // default stub.
            _ctxSettingsStub = ctxSettingsStub;
        }

        /// <summary>
        /// This function is used to Save current setting when save button is pressed
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            // If neither Yes nor OS resolution is checked, the choice falls back to No.
            DPI set_dpi = DPI.EnabledNo;
            if (radioButtonYes.Checked)
            {
                set_dpi = DPI.EnabledYes;
            }
            else if (radioButtonOSResolution.Checked)
            {
                set_dpi = DPI.OSResolution;
            }

            //Only do below for ICAClient Lux, not for Receiver.
            if (GALRIZOPlatformHelper.IsEnabledLdFeatureConfigManager())
            {
                // A boolean entry can only hold Yes or No, so OS resolution is stored by removing
                // enable_DPI instead of writing a value.
                if (set_dpi == DPI.EnabledNo || set_dpi == DPI.EnabledYes)
                {
                    bool isEnabled = true;
                    if (set_dpi == DPI.EnabledNo)
                        isEnabled = false;
                    _ctxSettingsStub.SetBoolean(4u, 1u, "ICA Client\\DPI", "enable_DPI", isEnabled);
                }
                else if (set_dpi == DPI.OSResolution)
                {
                    _ctxSettingsStub.RemoveBoolean(4u, 1u, "ICA Client\\DPI", "enable_DPI");
                }
            }

            //Below need to be done for receiver-Windows &desktop as well as ICAClient-Lux.
            //due to error situation on receiver-Windows, wrap whole into try-catch
            Microsoft.Win32.RegistryKey key = null;
            // The catch is empty and swallows any registry exception, so the form still closes
            // after a failed write.
            try
            {
                //Receiver for Windows:
                //Set Current User as below:
                //Legacy case registry key: Setting save into HKEY_CURRENT_USER\Software\Obrotro\ICA Client\DPI\DpiAware
                //Current registry key: HKEY_CURRENT_USER\Software\Obrotro\ICA Client\DPI\Enable_DPI  //Priority 3
                //Critical: Any logic change made here need to have concern about remove other regiestry key setting value, e.g. under Current user

                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\ICA Client\DPI", true);
                // CreateSubKey returns a writable key, so the create path can write just like the
                // open path.
                if (key == null)
                {
                    key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Obrotro\ICA Client\DPI");
                }
                if (key != null)
                {
                    if (set_dpi == DPI.EnabledNo || set_dpi == DPI.EnabledYes)
                    {
                        // Only one of the two value names is kept at a time. Form1_Load reads
                        // Enable_DPI first and checks DpiAware only when Enable_DPI is absent.
                        // Leaving a stale Enable_DPI behind would therefore hide a newer DpiAware
                        // choice.
                        key.DeleteValue("DpiAware", false);
                        // The enum number is stored as is: Yes writes Enable_DPI=1, No writes
                        // Enable_DPI=0, and OS resolution writes DpiAware=2.
                        key.SetValue("Enable_DPI", (int)set_dpi, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                    else if (set_dpi == DPI.OSResolution)
                    {
                        key.DeleteValue("Enable_DPI", false);
                        key.SetValue("DpiAware", (int)set_dpi, Microsoft.Win32.RegistryValueKind.DWord);
                    }

                    key.Close();
                    key = null;
                }
            }
            catch
            {
                //Receiver for Windows currently have to accept registry access security issue.
            }

            this.Close();
        }

        private void RadiogroupSetDPI(DPI dpiSetting)
        {
            // Values read from the registry are cast straight to DPI, so a stored 5 is greater
            // than Unset and returns here with no button changed.
            if (dpiSetting < DPI.EnabledNo || dpiSetting >= DPI.Unset)
                return;
            else if (DPI.EnabledYes == dpiSetting)
            {
                radioButtonNo.Checked = false;
                radioButtonYes.Checked = true;
                radioButtonOSResolution.Checked = false;
            }
            else if (DPI.EnabledNo == dpiSetting)
            {
                radioButtonYes.Checked = false;
                radioButtonNo.Checked = true;
                radioButtonOSResolution.Checked = false;
            }
            else
            {
                radioButtonYes.Checked = false;
                radioButtonNo.Checked = false;
                radioButtonOSResolution.Checked = true;
            }
        }

        /// <summary>
        /// This function will load the form and check which option is set (Ofcourse if a option is set)
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            DPI showSetting_UserApp = DPI.Unset;  //Higher priority for USER registry section
            DPI showSetting_User = DPI.Unset;
            DPI showSetting_Machine = DPI.Unset;  //Lower priority than USER section. On ULB platform, show this only when USER value empty
            bool isEnableLdFeature = GALRIZOPlatformHelper.IsEnabledLdFeatureConfigManager();

            //registry key: HKEY_LOCAL_MACHINE\Software\Policies\Obrotro\ICA Client\DPI\Enable_DPI  //Priority 1st
            Microsoft.Win32.RegistryKey key = null;
            // Opened read-only; a missing key leaves the machine value Unset.
            key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Policies\Obrotro\ICA Client\DPI");
            if (key != null)
            {
                // GetValue falls back to Unset when the value is missing, and the result goes
                // through ToString and uint.Parse. A value that is not an unsigned integer string
                // makes Parse throw, and nothing in this method catches it.
                showSetting_Machine = (DPI)uint.Parse(key.GetValue("Enable_DPI", (uint)DPI.Unset).ToString());
                if (showSetting_Machine == DPI.Unset)
                    showSetting_Machine = (DPI)uint.Parse(key.GetValue("DpiAware", (uint)DPI.Unset).ToString());

                key.Close();
                key = null;
            }

            //ULB policy: USER > COMPUTER, and only via "enable_DPI" key will nodify this kind of setting
            if ((showSetting_Machine == DPI.Unset) && isEnableLdFeature)
            {
                // Only a zero result is used; any other result leaves showSetting_User Unset, and
                // the current-user registry value then decides.
                var (result, val) = _ctxSettingsStub.GetBoolean(1u, "ICA Client\\DPI", "enable_DPI");
                if (result == 0)
                    showSetting_User = (val ? DPI.EnabledYes : DPI.EnabledNo);
            }

            //registry key: HKEY_CURRENT_USER\Software\Obrotro\ICA Client\DPI\Enable_DPI  //Priority 3rd
            key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\ICA Client\DPI");
            if (key != null)
            {
                showSetting_UserApp = (DPI)uint.Parse(key.GetValue("Enable_DPI", (uint)DPI.Unset).ToString());
                if (showSetting_UserApp == DPI.Unset)
                    showSetting_UserApp = (DPI)uint.Parse(key.GetValue("DpiAware", (uint)DPI.Unset).ToString());

                key.Close();
                key = null;
            }

            //Display UI
            if (showSetting_Machine != DPI.Unset)
            {
                //disable everything: from computer policy
                warningLabel.Visible = true;
                pictureBox1.Visible = true;
                btnSave.Enabled = false;
                radioButtonYes.Enabled = false;
                radioButtonNo.Enabled = false;
                radioButtonOSResolution.Enabled = false;
            }

            // Priority goes machine policy, then the stub value, then the current-user registry,
            // then No as the default. For example, with no machine key and Enable_DPI=1 under the
            // current user, Yes is checked.
            if (showSetting_Machine != DPI.Unset)
            {
                RadiogroupSetDPI(showSetting_Machine);
            }
            else if (showSetting_User != DPI.Unset)
            {
                if (isEnableLdFeature)
                {
                    var (result, permission) = _ctxSettingsStub.GetPermission(1u, "ICA Client");
                    // A nonzero permission result is treated as having no restriction, so the
                    // controls stay enabled.
                    if (result != 0)  //No user policy right setting
                        permission = true;  //Enable GUI
                    btnSave.Enabled = permission;
                    radioButtonYes.Enabled = permission;
                    radioButtonNo.Enabled = permission;
                    radioButtonOSResolution.Enabled = permission;

                    RadiogroupSetDPI(showSetting_User);
                }
            }
            else if (showSetting_UserApp != DPI.Unset)
            {
                RadiogroupSetDPI(showSetting_UserApp);
            }
            else
            {
                //USER setting null, and other Machine/ULB user section by default
                RadiogroupSetDPI(DPI.EnabledNo);
            }

            // Runs after every branch, including the one that sets permission above, so Save
            // always starts disabled until a radio button changes.
            btnSave.Enabled = false;
        }

        /// <summary>
        /// Disposes the designer container only when disposing is true, then lets Form release the
        /// rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, places them in panel1, and wires the handlers. Branding is applied
        /// last, after layout resumes.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DPISettingsOptionForm));
            this.label1 = new Label();
            this.radioButtonYes = new RadioButton();
            this.panel1 = new Panel();
            this.radioButtonOSResolution = new RadioButton();
            this.radioButtonNo = new RadioButton();
            this.pictureBox1 = new PictureBox();
            this.warningLabel = new Label();
            this.btnSave = new Button();
            this.btnCancel = new Button();
            this.panel1.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new Font("Segoe UI", 15F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = Color.FromArgb(51, 51, 51);
            this.label1.Location = new Point(32, 41);
            this.label1.Name = "label1";
            this.label1.Size = new Size(531, 54);
            this.label1.TabIndex = 0;
            this.label1.Text = Resources.DPIOption_label1_text;
            // 
            // radioButtonYes
            // 
            this.radioButtonYes.Anchor = AnchorStyles.None;
            this.radioButtonYes.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.radioButtonYes.ForeColor = Color.FromArgb(51, 51, 51);
            this.radioButtonYes.Location = new Point(74, 118);
            this.radioButtonYes.Name = "radioButtonYes";
            this.radioButtonYes.Size = new Size(367, 21);
            this.radioButtonYes.TabIndex = 1;
            this.radioButtonYes.TabStop = true;
            this.radioButtonYes.Text = Resources.DPIOption_radioButtonYes_text;
            this.radioButtonYes.UseVisualStyleBackColor = true;
            this.radioButtonYes.CheckedChanged += new EventHandler(this.radioButtonYes_CheckedChanged);
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.Transparent;
            this.panel1.BorderStyle = BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.radioButtonOSResolution);
            this.panel1.Controls.Add(this.radioButtonNo);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.warningLabel);
            this.panel1.Controls.Add(this.radioButtonYes);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.panel1.Location = new Point(-3, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(580, 313);
            this.panel1.TabIndex = 3;
            // 
            // radioButtonOSResolution
            // 
            this.radioButtonOSResolution.Anchor = AnchorStyles.None;
            this.radioButtonOSResolution.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.radioButtonOSResolution.ForeColor = Color.FromArgb(51, 51, 51);
            this.radioButtonOSResolution.Location = new Point(74, 203);
            this.radioButtonOSResolution.Name = "radioButtonOSResolution";
            this.radioButtonOSResolution.Size = new Size(367, 21);
            this.radioButtonOSResolution.TabIndex = 7;
            this.radioButtonOSResolution.TabStop = true;
            this.radioButtonOSResolution.Text = Resources.DPIOption_radioButtonOSResolution_text;
            this.radioButtonOSResolution.UseVisualStyleBackColor = true;
            this.radioButtonOSResolution.CheckedChanged += new EventHandler(this.radioButtonOSResolution_CheckedChanged);
            // 
            // radioButtonNo
            // 
            this.radioButtonNo.Anchor = AnchorStyles.None;
            this.radioButtonNo.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.radioButtonNo.ForeColor = Color.FromArgb(51, 51, 51);
            this.radioButtonNo.Location = new Point(74, 161);
            this.radioButtonNo.Name = "radioButtonNo";
            this.radioButtonNo.Size = new Size(367, 21);
            this.radioButtonNo.TabIndex = 2;
            this.radioButtonNo.TabStop = true;
            this.radioButtonNo.Text = Resources.DPIOption_radioButtonNo_text;
            this.radioButtonNo.UseVisualStyleBackColor = true;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new Point(32, 256);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(33, 31);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 6;
            this.pictureBox1.TabStop = false;
            // 
            // warningLabel
            // 
            this.warningLabel.Font = new Font("Segoe UI", 8F);
            this.warningLabel.ForeColor = Color.Black;
            this.warningLabel.Location = new Point(71, 265);
            this.warningLabel.Name = "warningLabel";
            this.warningLabel.Size = new Size(399, 22);
            this.warningLabel.TabIndex = 3;
            this.warningLabel.Text = Resources.DPIOption_label2_text;
            // 
            // btnSave
            // 
            this.btnSave.Location = new Point(369, 331);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(75, 23);
            this.btnSave.TabIndex = 4;
            this.btnSave.Text = Resources.DPIOption_btnSave_text;
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.AutoSize = true;
            this.btnCancel.Location = new Point(464, 331);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = Resources.DPIOption_btnCancel_text;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // DPISettingsOptionForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(573, 372);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DPISettingsOptionForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Load += new EventHandler(this.Form1_Load);
            this.panel1.ResumeLayout(false);
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
            BrandingHelperUI.BrandingHelperUI.ApplyBranding(this, true, true);
        }

        /// <summary>
        /// These numbers are written straight to the registry as DWORDs, and RadiogroupSetDPI
        /// compares them as a range. Unset is never stored; it is the default passed to GetValue,
        /// meaning no value was found.
        /// </summary>
        enum DPI
        {
            EnabledNo = 0,
            EnabledYes = 1,
            OSResolution = 2,
            Unset = 3
        };
    }
}
