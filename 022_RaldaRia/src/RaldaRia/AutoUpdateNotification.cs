/*
 * A WinForms dialog that tells the user an update is ready and hands back OK from the
 * download/install button or Cancel from the cancel button. The owner constructs it, may call
 * UpdateAppsList with a semicolon-separated list of applications, and then shows it. A non-empty
 * list adds a read-only text box and a description label and enlarges the layout. One DPIUtility
 * holds the last applied DPI in preDpi: the constructor reads the current value, ResizeDialogBox
 * scales from it, and WM_DPICHANGED rescales each control by the new/old ratio before storing the
 * new value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RaldaRia
{
    /// <summary>
    /// This Class is used to display the Auto Update Notification.
    /// </summary>
    public class AutoUpdateNotification : Form
    {
        private MainPage parent;

        private System.ComponentModel.IContainer components;
        public Button ButtonDownloadInstallUpdate;
        public Button ButtonCancelUpdate;
        private Label LabelHeading;
        private PictureBox pictureBox1;
        private TextBox textBox1;
        private Label DescriptionLabel;

        /// <summary>
        /// This class object is used to handle the DPIChange event.
        /// </summary>
        private DPIUtility dPIUtility = new DPIUtility();
        
        /// <summary>
        /// Constructor to handle the initiation.
        /// </summary>
        /// <param name="parent">Parent object</param>
        public AutoUpdateNotification(MainPage parent)
        {
            // Initiate DPIUtility object
            dPIUtility.preDpi = dPIUtility.GetDPIValue();

            // Initialize the class object
            this.parent = parent;
            InitializeComponent(false);
            // The Cancel text is set here because the button exists only after InitializeComponent
            // has run.
            ButtonCancelUpdate.Text = UpdaterResources.UpdaterResource.ButtonCancel;

            // Initiate new Dpi Value
            dPIUtility.SetPicture(ref pictureBox1, this, dPIUtility.preDpi);
            // The dialog opens in front of other windows; AutoUpdateNotification_Shown clears
            // TopMost, so other windows can cover it after that.
            this.TopMost = true;
        }

        /// <summary>
        /// This method is used to Resize the dialog based on DPISettings
        /// </summary>
        public void ResizeDialogBox()
        {

            // resize all element in the dialog
            float newdpi = dPIUtility.preDpi / 96F;
            // The factor is preDpi/96, so 144 DPI gives 1.5 and moves textBox1 from (50,52) to
            // (75,78). Each call multiplies the current values again.
            this.textBox1.Location = new System.Drawing.Point((int)(this.textBox1.Location.X * newdpi), (int)(this.textBox1.Location.Y * newdpi));
            this.textBox1.Size = new System.Drawing.Size((int)(this.textBox1.Width * newdpi), (int)(this.textBox1.Height * newdpi));
            this.DescriptionLabel.Location = new System.Drawing.Point((int)(this.DescriptionLabel.Location.X * newdpi), (int)(this.DescriptionLabel.Location.Y * newdpi));
            this.DescriptionLabel.Size = new System.Drawing.Size((int)(this.DescriptionLabel.Width * newdpi), (int)(this.DescriptionLabel.Height * newdpi));
            // The new client height is built from the outer Width and Height plus 16 scaled pixels
            // (24 at 1.5) to make room for the list.
            this.ClientSize = new Size(this.Width, this.Height + (int)(16 * newdpi));
            // Both buttons keep their X and move down 40 scaled pixels so they sit below the text
            // box.
            this.ButtonDownloadInstallUpdate.Location = new System.Drawing.Point(ButtonDownloadInstallUpdate.Location.X, ButtonDownloadInstallUpdate.Location.Y + (int)(40 * newdpi));
            this.ButtonCancelUpdate.Location = new System.Drawing.Point(ButtonCancelUpdate.Location.X, ButtonCancelUpdate.Location.Y + (int)(40 * newdpi));

        }

        /// <summary>
        /// This method is used to update the available apps list.
        /// </summary>
        /// <param name="activeAppList">Active Apps</param>
        public void UpdateAppsList(string activeAppList)
        {
            if (String.IsNullOrWhiteSpace(activeAppList) == false)
            {
                // RemoveEmptyEntries drops blank items, so "a;;b;" adds two lines.
                String[] apps = activeAppList.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (String application in apps)
                {
                    textBox1.AppendText(application + Environment.NewLine);
                }
                // Above five entries the box switches to a vertical scroll bar only; otherwise it
                // keeps the Both setting from InitializeComponent.
                if (apps.Length > 5)
                {
                    textBox1.ScrollBars = ScrollBars.Vertical;
                }
                // The text box and the description label join the form only here, so without a
                // list they never appear.
                this.Controls.Add(textBox1);
                this.Controls.Add(DescriptionLabel);
                ButtonDownloadInstallUpdate.Text = UpdaterResources.UpdaterResource.CloseAndUpdate;
                ResizeDialogBox();
            }
            else
            {
                // A null, empty or whitespace list changes only the button text and leaves the
                // layout alone.
                ButtonDownloadInstallUpdate.Text = UpdaterResources.UpdaterResource.UpdateNow;
            }
        }

        /// <summary>
        /// This method is used to handle the click event on the Cancel Button.
        /// </summary>
        private void CancelUpdate_Click(object sender, EventArgs e)
        {
            // ShowDialog returns the DialogResult set before Close.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void Update_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// This method is used to handle the windows procedure.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == DPIUtility.WM_NCCREATE)
            {
                 dPIUtility.Scale_NonClientArea(m.HWnd);
            }
            else if (m.Msg == DPIUtility.WM_DPICHANGED)
            {
                // The low word of wParam holds the new X-axis DPI; for example, 0x00780078 gives
                // 120.
                int dpi = (int)(m.WParam.ToInt32() & 0xFFFF);
                // Multiplying before dividing keeps integer precision: a width of 562 going from
                // 96 to 144 DPI becomes 843.
                this.Size = new Size(this.Width * dpi / dPIUtility.preDpi, this.Height * dpi / dPIUtility.preDpi);
                dPIUtility.Scale_Button(ref ButtonDownloadInstallUpdate, dpi);
                dPIUtility.Scale_Button(ref ButtonCancelUpdate, dpi);
                dPIUtility.Scale_Label(ref LabelHeading, dpi);
                dPIUtility.Scale_TextBox(ref textBox1, dpi);
                dPIUtility.Scale_Label(ref DescriptionLabel, dpi);
                dPIUtility.Scale_PictureBox(ref pictureBox1,this, dpi);
                this.Update();
                // preDpi is updated last because every Scale_ call above divides by the old value.
                dPIUtility.preDpi = dpi;
            }
            // Every message, including the two handled above, still reaches the default window
            // procedure.
            base.WndProc(ref m);
        }


        /// <summary>
        /// This method is used to handle the event when Form got shown.
        /// </summary>
        private void AutoUpdateNotification_Shown(object sender, EventArgs e)
        {
            this.TopMost = false;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is used to create and lay out the dialog controls.
        /// </summary>
        private void InitializeComponent(bool AppListAvailable = false)
        {
            this.ButtonDownloadInstallUpdate = new System.Windows.Forms.Button();
            this.ButtonCancelUpdate = new System.Windows.Forms.Button();
            this.LabelHeading = new System.Windows.Forms.Label();
            this.DescriptionLabel = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // ButtonDownloadInstallUpdate
            // 
            this.ButtonDownloadInstallUpdate.AutoSize = true;
            this.ButtonDownloadInstallUpdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ButtonDownloadInstallUpdate.Location = new System.Drawing.Point(50, 90);
            this.ButtonDownloadInstallUpdate.Name = "ButtonDownloadInstallUpdate";
            this.ButtonDownloadInstallUpdate.Size = new System.Drawing.Size(154, 28);
            this.ButtonDownloadInstallUpdate.TabIndex = 1;
            this.ButtonDownloadInstallUpdate.UseVisualStyleBackColor = true;
            this.ButtonDownloadInstallUpdate.Click += new System.EventHandler(this.Update_Click);
            // 
            // ButtonCancelUpdate
            // 
            this.ButtonCancelUpdate.AutoSize = true;
            this.ButtonCancelUpdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ButtonCancelUpdate.Location = new System.Drawing.Point(370, 90);
            this.ButtonCancelUpdate.Name = "ButtonCancelUpdate";
            this.ButtonCancelUpdate.Size = new System.Drawing.Size(154, 28);
            this.ButtonCancelUpdate.TabIndex = 2;
            this.ButtonCancelUpdate.UseVisualStyleBackColor = true;
            this.ButtonCancelUpdate.Click += new System.EventHandler(this.CancelUpdate_Click);
            // 
            // LabelHeading
            // 
            this.LabelHeading.AutoSize = true;
            this.LabelHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelHeading.Location = new System.Drawing.Point(48, 10);
            this.LabelHeading.Name = "LabelHeading";
            this.LabelHeading.Size = new System.Drawing.Size(0, 20);
            this.LabelHeading.TabIndex = 3;
            this.LabelHeading.Text = UpdaterResources.UpdaterResource.UpdatesAvailable;
            // 
            // DescriptionLabel
            // 
            this.DescriptionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DescriptionLabel.Location = new System.Drawing.Point(50, 30);
            this.DescriptionLabel.Name = "DescriptionLabel";
            this.DescriptionLabel.Size = new System.Drawing.Size(500, 36);
            this.DescriptionLabel.TabIndex = 3;
            this.DescriptionLabel.Text = UpdaterResources.UpdaterResource.CloseSessionsAndUpdate;
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.Control;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox1.Location = new System.Drawing.Point(50, 52);
            this.textBox1.Margin = new System.Windows.Forms.Padding(2);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox1.Size = new System.Drawing.Size(488, 74);
            this.textBox1.TabIndex = 4;
            this.textBox1.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox1.Location = new System.Drawing.Point(10, 10);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(2);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(36, 36);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 8;
            this.pictureBox1.TabStop = false;
            // 
            // AutoUpdateNotification
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(562, 130);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.ButtonCancelUpdate);
            this.Controls.Add(this.ButtonDownloadInstallUpdate);
            this.Controls.Add(this.LabelHeading);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AutoUpdateNotification";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "AutoUpdateNotification";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

            // Branding for the Dialog
            this.Text = String.Format(UpdaterResources.UpdaterResource.DialogHeading, BrandingHelper.BrandingHelper.BrandName);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TopMost = true;
            this.Shown += new System.EventHandler(this.AutoUpdateNotification_Shown);
            MainPage.ApplyBranding_UpdaterDialog(this, pictureBox1, false);
        }
    }
}
