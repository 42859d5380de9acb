using RaldaRia.Helpers;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;


namespace RaldaRia
{
    /// <summary>
    /// This Class is used to Check for Updates.
    /// </summary>
    public class CheckingForUpdates : Form
    {
        /// <summary>
        /// This delegate is used to track the events of checking for updates.
        /// The delegate implementation is part of UI assembly.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int UpdaterValidationCallback(UPDATER_CHECK_STATUS updaterCheckStatus, uint updaterCheckExitcode);

        /// <summary>
        /// This Structure is used to perform the Updater_Check_Callback from wrapper.
        /// </summary>
        public struct _UpdaterCheckInfo
        {
            public int updaterCheckStatus; // This member contains a update_check_status value.
            public int dwResult; // This member contains a result value
            public IntPtr hEvent; // This member contains an unnamed event value
        }

        // WM_COPYDATA : To identify the object used to pass the data
        public static readonly int WM_COPYDATA = 0x004A;
        public struct CopyDataStruct
        {
            public IntPtr dwData; //message identifier
            public int cbData;    //data size
            public IntPtr lpData; //actual data
        }

        // This member is used to store the available updates
        private AVAILABLE_UPDATES[] m_AvailableUpdates;

        private System.ComponentModel.IContainer components;
        private ProgressBar progressBar1;
        private PictureBox pictureBox1;
        private Label label_CheckForUpdates;
        private Button btn_Cancel;

        /// <summary>
        /// This method validates whether updates are available.
        /// </summary>
        /// <param name="handleToWindow">Handle to the window.</param>
        /// <returns>Error code if Failure. </returns>
        [DllImport("TorteZoHelper.dll")]
        public static extern uint BootstrapUpdaterValidation(IntPtr handleToWindow);

        /// <summary>
        /// This method set whether UI checking for updates is running or not.
        /// </summary>
        [DllImport("TorteZoHelper.dll")]
        public static extern void SetUpdaterCheckStatus(uint dwStatus);

        /// <summary>
        /// This method is used to set an event to synchronize UI and process components while checking for updates.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool SetEvent(IntPtr hEvent);
              
        /// <summary>
        /// Close button of user is disabled 
        /// </summary>
        private const int CP_NOCLOSE_BUTTON = 0x200;

        /// <summary>
        /// This class object is used to handle the DPIChange event.
        /// </summary>
        private DPIUtility dPIUtility = new DPIUtility();
        
        /// <summary>
        /// Constructor
        /// </summary>
        public CheckingForUpdates()
        {
            dPIUtility.preDpi = dPIUtility.GetDPIValue();

            m_AvailableUpdates = null;
            InitializeComponent();
            TopMost = false;
            btn_Cancel.Text = UpdaterResources.UpdaterResource.ButtonCancel;
            this.Text = String.Format(UpdaterResources.UpdaterResource.DialogHeading, BrandingHelper.BrandingHelper.BrandName);
            label_CheckForUpdates.Text = UpdaterResources.UpdaterResource.CheckingForUpdates;

            // Initiate the Accessible Description
            this.AccessibleDescription = this.Text + label_CheckForUpdates.Text;

            // Branding for the Dialog
            this.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            btn_Cancel.Font = new Font("Segoe UI Symbol", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            

            dPIUtility.SetPicture(ref pictureBox1, this, dPIUtility.preDpi);
        }

        /// <summary>
        /// Intimation from callback about Status of thread executing BootstrapUpdaterValidation().
        /// This method updates the UI based on update validation.
        /// </summary>
        /// <param name="updaterCheckStatus">Status of update</param>
        /// <param name="updaterCheckExitcode">Result of update</param>
        public int UpdateValidationStatus(UPDATER_CHECK_STATUS updaterCheckStatus, UInt32 updaterCheckExitcode)
        {
            // Any other status leaves DialogResult unset, so the dialog stays open. RETURN_SUCCESS
            // is still returned.
            switch (updaterCheckStatus)
            {
                case UPDATER_CHECK_STATUS.UPDATER_CHECK_COMPLETED_SUCCESS:
                    {
                        int cnt = 0;

                        // retVal alone decides Yes or No. cnt only decides whether the update list
                        // is filled, so Yes with an empty list is possible.
                        int retVal = UpdaterServiceUtility.NativeUpdaterHelper.IsUpdateAvailable(ref cnt, UpdaterServiceUtility.NativeUpdaterHelper.isCallFromSsp) ;

                        if (cnt > 0)
                        {
                            // One buffer for cnt entries: with cnt 3 it is 3*SizeOf bytes, and
                            // entry i is read at offset len*i. It is freed once all entries are
                            // copied into managed structures.
                            IntPtr availableUpdates = Marshal.AllocHGlobal(cnt * Marshal.SizeOf(typeof(AVAILABLE_UPDATES)));
                            UpdaterServiceUtility.NativeUpdaterHelper.GetAvailableUpdates(ref availableUpdates);
                            m_AvailableUpdates = new AVAILABLE_UPDATES[cnt];

                            IntPtr ptr = availableUpdates;
                            // Ensure the memory is not cleared up by the GC while we are 
                            // Reconstructing our managed structure, which actually points to it.
                            // Starting .NET 4, this is not necessary, because the GC is pretty clever.
                            GC.KeepAlive(ptr);

                            for (int i = 0; i < cnt; ++i)
                            {
                                AVAILABLE_UPDATES tmp = new AVAILABLE_UPDATES();
                                int len = Marshal.SizeOf(typeof(AVAILABLE_UPDATES));
                                Marshal.PtrToStructure(
                                    ptr + len * i,
                                    tmp);
                                m_AvailableUpdates[i] = tmp;
                            }
                            Marshal.FreeHGlobal(availableUpdates);
                        }
                        // On a modal form, setting DialogResult closes it. ShowDialog in
                        // StartCheckingForUpdates then returns this value.
                        this.DialogResult = (retVal == NativeHelperConstants.RETURN_FAILURE ? DialogResult.No : DialogResult.OK);
                        break;
                    }

                case UPDATER_CHECK_STATUS.UPDATER_CHECK_COMPLETED_ERROR:
                    {
                        this.DialogResult = DialogResult.Abort;
                        break;
                    }

                case UPDATER_CHECK_STATUS.UPDATER_CHECK_CANCELLED:
                    {
                        this.DialogResult = DialogResult.Cancel;
                        break;
                    }
            }
            // This return value is what WndProc passes to SetUpdaterCheckStatus.
            return NativeHelperConstants.RETURN_SUCCESS;
        }

        /// <summary>
        /// This method is used to start the checking for updates.
        /// </summary>
        public DialogResult StartCheckingForUpdates()
        {
            // Reading Handle forces window creation, so WM_COPYDATA has a target before the dialog
            // is shown.
            UpdaterServiceUtility.NativeUpdaterHelper.BootstrapUpdaterValidation(Handle);          // Queue Work Item
            return ShowDialog();                        // Form close event will send the DialogResult

        }

        /// <summary>
        /// This method is used to take the action of the cancel button.
        /// </summary>
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            //start simulation of user cancellation pressing Cancel

            UpdaterServiceUtility.NativeUpdaterHelper.InitiateUpdaterCheckCancellation();
            // Disabled so cancellation is requested only once. The dialog stays until a status
            // message sets DialogResult.
            btn_Cancel.Enabled = false;
        }


        /// <summary>
        /// This method is used to get information about the available updates. 
        /// </summary>
        public int IsUpdateAvailable(out AVAILABLE_UPDATES[] availableUpdates)
        {
            // Null until a successful check has reported cnt > 0. Until then the result is 0 and
            // null.
            if (m_AvailableUpdates != null)
            {
                availableUpdates = m_AvailableUpdates;
                return m_AvailableUpdates.Length;
            }
            availableUpdates = null;
            return 0;

        }


        /// <summary>
        /// Win32 API to Disable close button
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                // Goes in ClassStyle because it is a window class style. Without a close button,
                // Cancel is the user's way out, though FormClosing also requests cancellation.
                createParams.ClassStyle = createParams.ClassStyle | CP_NOCLOSE_BUTTON;
                return createParams;
            }
        }

        /// <summary>
        /// This method is used to handle the windows procedure.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Receives check status from the native helper started by BootstrapUpdaterValidation.
            if (WM_COPYDATA == m.Msg)
            {
                try
                {
                    _UpdaterCheckInfo updaterCheckInfo = new _UpdaterCheckInfo();
                    CopyDataStruct lparam = (CopyDataStruct)Marshal.PtrToStructure(m.LParam, typeof(CopyDataStruct));

                    // The size check ignores WM_COPYDATA whose payload does not match
                    // _UpdaterCheckInfo. Such messages go straight to base.WndProc.
                    if (lparam.cbData == Marshal.SizeOf(updaterCheckInfo))
                    {
                        // Copied out now because WM_COPYDATA data is valid only while the message
                        // is being handled. The lambda uses this copy.
                        updaterCheckInfo = (_UpdaterCheckInfo)Marshal.PtrToStructure(lparam.lpData, typeof(_UpdaterCheckInfo));

                        // Status handling runs off the UI thread so WndProc returns at once.
                        // SetEvent follows SetUpdaterCheckStatus, so whatever waits on hEvent sees
                        // the status already recorded.
                        ThreadPool.QueueUserWorkItem((o) =>
                        {
                            UpdaterServiceUtility.NativeUpdaterHelper.SetUpdaterCheckStatus((uint)UpdateValidationStatus((UPDATER_CHECK_STATUS)updaterCheckInfo.updaterCheckStatus, (uint)updaterCheckInfo.dwResult));
                            UpdaterServiceUtility.NativeUpdaterHelper.SetEvent(updaterCheckInfo.hEvent);
                        });
                    }
                }
                catch (Exception e)
                {
                    // Read failures are logged, not rethrown, so the message still reaches
                    // base.WndProc.
                    UpdaterServiceUtility.NativeUpdaterHelper.WriteUILog(e.ToString());
                }
            }
            else if (m.Msg == DPIUtility.WM_NCCREATE)
            {
                dPIUtility.Scale_NonClientArea(m.HWnd);
            }
            else if (m.Msg == DPIUtility.WM_DPICHANGED)
            {
                // Same rule as the other dialog: scale everything from the old preDpi, then store
                // the new one.
                int dpi = (int)(m.WParam.ToInt32() & 0xFFFF);
                this.Size = new Size(this.Width * dpi / dPIUtility.preDpi, this.Height * dpi / dPIUtility.preDpi);
                dPIUtility.Scale_Button(ref btn_Cancel, dpi);
                dPIUtility.Scale_Label(ref label_CheckForUpdates,  dpi);
                dPIUtility.Scale_ProgressBar(ref progressBar1, dpi);
                dPIUtility.Scale_PictureBox(ref pictureBox1,this, dpi);
                this.Update();
                dPIUtility.preDpi = dpi;
            }
            base.WndProc(ref m);
            return;
        }

        /// <summary>
        /// This method is used to handle the Form close event.
        /// </summary>
        private void CheckingForUpdates_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Every close, including one caused by a final status, requests cancellation of the
            // check.
            UpdaterServiceUtility.NativeUpdaterHelper.InitiateUpdaterCheckCancellation();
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
        private void InitializeComponent()
        {
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label_CheckForUpdates = new System.Windows.Forms.Label();
            this.btn_Cancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(60, 62);
            this.progressBar1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(640, 25);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(4, 7);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(45, 46);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // label_CheckForUpdates
            // 
            this.label_CheckForUpdates.AutoSize = true;
            this.label_CheckForUpdates.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_CheckForUpdates.Location = new System.Drawing.Point(60, 15);
            this.label_CheckForUpdates.Name = "label_CheckForUpdates";
            this.label_CheckForUpdates.Size = new System.Drawing.Size(0, 25);
            this.label_CheckForUpdates.TabIndex = 2;
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Location = new System.Drawing.Point(540, 111);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(160, 34);
            this.btn_Cancel.TabIndex = 3;
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // CheckingForUpdates
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(749, 160);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.label_CheckForUpdates);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CheckingForUpdates";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CheckingForUpdates_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

            MainPage.ApplyBranding_UpdaterDialog(this, pictureBox1, false);
        }
    }
}
