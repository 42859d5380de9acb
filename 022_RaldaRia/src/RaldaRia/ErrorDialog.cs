/*
 * Shows a fixed-size, centred message dialog for the updater, with a bold heading, a read-only
 * description and up to two buttons. Each button's caption and DialogResult come from an
 * ERROR_DIAG_BUTTON_TYPE. One constructor loads the heading and message from UpdaterResource for
 * an ERROR_TYPE; the other takes both texts directly. Both constructors record the starting DPI
 * before InitializeComponent builds the controls, then map each button type to a caption and a
 * stored result. The click handlers copy the stored result into DialogResult, and WndProc rescales
 * the window and its controls whenever Windows reports a DPI change.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaldaRia.Helpers;
using RaldaRia.UpdaterResources;
using BrandingHelper;
using System.Runtime.InteropServices;
namespace RaldaRia
{
    /// <summary>
    /// To show the Error messages on scree
    /// </summary>
    public class ErrorDialog : Form
    {
        #region Member variables
        /// <summary>
        /// Result returned when FirstButton is clicked. It stays DialogResult.None if the first
        /// type was NONE or is not listed in the constructor's switch.
        /// </summary>
        private DialogResult m_FristButtonResult;
        /// <summary>
        /// Result returned when SecondButton is clicked, set the same way as m_FristButtonResult.
        /// </summary>
        private DialogResult m_SecondButtonReseult;
        /// <summary>
        /// Its preDpi holds the DPI that the current control sizes were laid out for; WndProc
        /// divides by it on each DPI change.
        /// </summary>
        readonly DPIUtility dPIUtility = new DPIUtility();
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor taking the error type as input to be shown on dialog
        /// </summary>
        /// <param name="ErrorType"></param>
        public ErrorDialog(ERROR_TYPE ErrorType,ERROR_DIAG_BUTTON_TYPE FristButtonType, ERROR_DIAG_BUTTON_TYPE SecondButtonType)
        {
            // Recorded before InitializeComponent, so the first WM_DPICHANGED scales from the DPI
            // at which the designer sizes were applied.
            dPIUtility.preDpi = dPIUtility.GetDPIValue();
            InitializeComponent();	
            this.Text = String.Format(UpdaterResource.DialogHeading, BrandingHelper.BrandingHelper.BrandName);
            // Starts topmost so the dialog appears above other windows; ErrorDialog_Shown clears
            // this once the dialog is on screen.
            this.TopMost = true;
            // A type this switch does not list, such as YES_FOLLOW_SF, falls to default. The
            // button then stays visible with no caption and a result of None, so clicking it does
            // not close the dialog.
            switch(FristButtonType)
            {
                case ERROR_DIAG_BUTTON_TYPE.ABORT:
                    this.FirstButton.Text = UpdaterResource.ButtonAbort;
                    this.m_FristButtonResult =  DialogResult.Abort;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.CANCEL:
                    this.FirstButton.Text = UpdaterResource.ButtonCancel;
                    this.m_FristButtonResult =  DialogResult.Cancel;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.NO:
                    this.FirstButton.Text = UpdaterResource.ButtonNO;
                    this.m_FristButtonResult =  DialogResult.No;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.OK:
                    this.FirstButton.Text = UpdaterResource.ButtonOk;
                    this.m_FristButtonResult =  DialogResult.OK;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.RETRY:
                    this.FirstButton.Text = UpdaterResource.ButtonRetry;
                    this.m_FristButtonResult =  DialogResult.Retry;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.YES:
                    this.FirstButton.Text = UpdaterResource.ButtonYES;
                    this.m_FristButtonResult =  DialogResult.Yes;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.NONE:
                    this.FirstButton.Hide();
                    break;
                default:
                    break;
            }
            switch(SecondButtonType)
            {
                case ERROR_DIAG_BUTTON_TYPE.ABORT:
                    this.SecondButton.Text = UpdaterResource.ButtonAbort;
                    this.m_SecondButtonReseult = DialogResult.Abort;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.CANCEL:
                    this.SecondButton.Text = UpdaterResource.ButtonCancel;
                    this.m_SecondButtonReseult = DialogResult.Cancel;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.NO:
                    this.SecondButton.Text = UpdaterResource.ButtonNO;
                    this.m_SecondButtonReseult = DialogResult.No;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.OK:
                    this.SecondButton.Text = UpdaterResource.ButtonOk;
                    this.m_SecondButtonReseult = DialogResult.OK;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.RETRY:
                    this.SecondButton.Text = UpdaterResource.ButtonRetry;
                    this.m_SecondButtonReseult = DialogResult.Retry;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.YES:
                    this.SecondButton.Text = UpdaterResource.ButtonYES;
                    this.m_SecondButtonReseult = DialogResult.Yes;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.NONE:
                    this.SecondButton.Hide();
                    break;
                // Gives the same Yes result as YES and differs only in caption, so callers cannot
                // tell the two apart by DialogResult.
                case ERROR_DIAG_BUTTON_TYPE.YES_FOLLOW_SF:
                    this.SecondButton.Text = UpdaterResource.ButtonYES_FOLLOW_SF;
                    this.m_SecondButtonReseult = DialogResult.Yes;
                    break;
                default:
                    break;
            }
            // Each case sets the heading and message from resources. A type not listed here leaves
            // the designer text "label1" in the heading and an empty description.
            switch(ErrorType)
            {
                case ERROR_TYPE.GALRETIA_UPDATER_SOFTWARE_UPTODATE:
                    this.Heading1.Text = UpdaterResource.CTX_UPDATER_SOFTWARE_UPTODATE_HED;
                    this.textBoxDescription.Text = UpdaterResource.CTX_UPDATER_SOFTWARE_UPTODATE_MES;
                    break;
                case ERROR_TYPE.GALRETIA_ERROR_CHECKING_UPDATES:
                    this.Heading1.Text = UpdaterResource.CTX_ERROR_CHECKING_UPDATES_HED;
                    this.textBoxDescription.Text = UpdaterResource.CTX_ERROR_CHECKING_UPDATES_MES;
                    break;
                case ERROR_TYPE.GALRETIA_ERROR_CANNOT_CREATE_COMMANDLINE:
                    this.Heading1.Text = UpdaterResource.CTX_ERROR_CANNOT_CREATE_COMMANDLINE_HED;
                    this.textBoxDescription.Text = UpdaterResource.CTX_ERROR_CANNOT_CREATE_COMMANDLINE_MES;
                    break;
                // Reuses the checking-updates heading; only the message is specific to this case.
                case ERROR_TYPE.GALRETIA_ERROR_INSTALLATION_ALREADY_RUNNING:
                    this.Heading1.Text = UpdaterResource.CTX_ERROR_CHECKING_UPDATES_HED;
                    this.textBoxDescription.Text = UpdaterResource.CTX_ERROR_INSTALLATION_ALREADY_RUNNING;
                    break;
                // Only this case also enlarges the form and repositions the buttons; every other
                // case keeps the designer positions.
                case ERROR_TYPE.GALRETIA_SHOW_USING_STORE_FRONT_POLICY:
                    this.Heading1.Text = UpdaterResource.UseStoreFrontPolicyText;
                    this.textBoxDescription.Text = UpdaterResource.UseStoreFrontPolicyDescription;
                    // increase width of window
                    this.Size = new Size(440, 152);
                    // incease description text box height
                    this.textBoxDescription.Size = new Size(388, 53);
                    // Align two button one on left one on right , leave 10 pixels spacing in both direction
                    int offset = this.Heading1.Top + this.Heading1.Height;
                    // Places the description 3 pixels below the heading's bottom edge. The
                    // heading's height is measured, because Heading1 is AutoSize.
                    this.textBoxDescription.Top = offset + 3;
                    int topBoundary = 10;
                    int buttonHeight = this.FirstButton.Height;
                    // Both buttons share a top edge 10 pixels above the bottom of the client area.
                    int buton_top = this.ClientSize.Height - topBoundary - buttonHeight;
                    int buton2_left = this.ClientSize.Width - topBoundary - FirstButton.Width;
                    // Positions are worked out from right to left. With 104-pixel buttons and
                    // client width W, FirstButton starts at W - 114 and SecondButton at W - 228,
                    // leaving a 10-pixel gap between them.
                    int buton_left = buton2_left - topBoundary - SecondButton.Width;

                    // FirstButton ends up on the right, the reverse of the designer layout, where
                    // it sits at x 148, left of SecondButton at 260.
                    this.FirstButton.Location = new Point(buton2_left, buton_top);
                    this.SecondButton.Location = new Point(buton_left, buton_top);
                    break;
                case ERROR_TYPE.GALRETIA_SERVER_NOT_REACHABLE:
                    this.Heading1.Text = UpdaterResource.CTX_SERVER_NOT_REACHABLE_HED;
                    this.textBoxDescription.Text = UpdaterResource.CTX_SERVER_NOT_REACHABLE_DES;
                    break;
                default:
                    break;
            }

            // Each child control gets an explicit font in InitializeComponent, so it keeps its own
            // font instead of inheriting this one.
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // Joins the caption, heading and message without separators for screen readers.
            this.AccessibleDescription = this.Text + this.Heading1.Text + this.textBoxDescription.Text;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Constructor taking the the headign and message text as the string input
        /// </summary>
        /// <param name="strErrorHeading"></param>
        /// <param name="strErrorMessage"></param>
        public ErrorDialog(string strErrorHeading, string strErrorMessage, ERROR_DIAG_BUTTON_TYPE FristButtonType, ERROR_DIAG_BUTTON_TYPE SecondButtonType)
        {
            // Sets the same DPI baseline as the ERROR_TYPE constructor, and likewise must run
            // before InitializeComponent.
            dPIUtility.preDpi = dPIUtility.GetDPIValue();
            InitializeComponent();	
            this.Text = String.Format(UpdaterResource.DialogHeading, BrandingHelper.BrandingHelper.BrandName);
            this.TopMost = true;
            switch(FristButtonType)
            {
                case ERROR_DIAG_BUTTON_TYPE.ABORT:
                    this.FirstButton.Text = UpdaterResource.ButtonAbort;
                    this.m_FristButtonResult = DialogResult.Abort;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.CANCEL:
                    this.FirstButton.Text = UpdaterResource.ButtonCancel;
                    this.m_FristButtonResult = DialogResult.Cancel;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.NO:
                    this.FirstButton.Text = UpdaterResource.ButtonNO;
                    this.m_FristButtonResult = DialogResult.No;
                    // Puts FirstButton first in the tab order when it is NO; the designer gives
                    // SecondButton index 0 and FirstButton index 3.
                    this.FirstButton.TabIndex = 0;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.OK:
                    this.FirstButton.Text = UpdaterResource.ButtonOk;
                    this.m_FristButtonResult = DialogResult.OK;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.RETRY:
                    this.FirstButton.Text = UpdaterResource.ButtonRetry;
                    this.m_FristButtonResult = DialogResult.Retry;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.YES:
                    this.FirstButton.Text = UpdaterResource.ButtonYES;
                    this.m_FristButtonResult = DialogResult.Yes;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.NONE:
                    this.FirstButton.Hide();
                    break;
                default:
                    break;
            }
            switch(SecondButtonType)
            {
                case ERROR_DIAG_BUTTON_TYPE.ABORT:
                    this.SecondButton.Text = UpdaterResource.ButtonAbort;
                    this.m_SecondButtonReseult = DialogResult.Abort;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.CANCEL:
                    this.SecondButton.Text = UpdaterResource.ButtonCancel;
                    this.m_SecondButtonReseult = DialogResult.Cancel;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.NO:
                    this.SecondButton.Text = UpdaterResource.ButtonNO;
                    this.m_SecondButtonReseult = DialogResult.No;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.OK:
                    this.SecondButton.Text = UpdaterResource.ButtonOk;
                    this.m_SecondButtonReseult = DialogResult.OK;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.RETRY:
                    this.SecondButton.Text = UpdaterResource.ButtonRetry;
                    this.m_SecondButtonReseult = DialogResult.Retry;
                    //Interchange the retry and abort button 
                    Point tempPoint = this.FirstButton.Location;
                    // Swaps the two buttons' positions whatever the first type is. With the
                    // designer locations, FirstButton moves to (260, 82) and SecondButton to (148,
                    // 82); SecondButton's Y is read from FirstButton's new location, so both stay
                    // on one row.
                    this.FirstButton.Location = this.SecondButton.Location;
                    this.SecondButton.Location = new Point(tempPoint.X, this.FirstButton.Location.Y);
                    break;
                case ERROR_DIAG_BUTTON_TYPE.YES:
                    this.SecondButton.Text = UpdaterResource.ButtonYES;
                    this.m_SecondButtonReseult = DialogResult.Yes;
                    // A YES second button moves to tab index 3. Paired with a NO first button at
                    // index 0, this puts No ahead of Yes in the tab order.
                    this.SecondButton.TabIndex = 3;
                    break;
                case ERROR_DIAG_BUTTON_TYPE.NONE:
                    this.SecondButton.Hide();
                    break;
                default:
                    break;
            }


            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));

            // The caller's strings are shown as given, with no resource lookup or formatting,
            // after the button setup has finished.
            this.Heading1.Text = strErrorHeading;
            this.textBoxDescription.Text = strErrorMessage;
            this.AccessibleDescription = this.Text + this.Heading1.Text + this.textBoxDescription.Text;
        }

        /// <summary>
        /// user32's HideCaret removes the caret from the window with the given handle; the
        /// description's click handlers call it.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool HideCaret(IntPtr hWnd);

        protected override void WndProc(ref Message m)
        {
            // WM_NCCREATE arrives while the window handle is being created, so the non-client area
            // is scaled before the window is first drawn.
            if (m.Msg == DPIUtility.WM_NCCREATE)
            {
                // WM_NCCREATE for adjusting buttons, border etc
                this.dPIUtility.Scale_NonClientArea(m.HWnd);
            }
            else if (m.Msg == DPIUtility.WM_DPICHANGED)
            {
                // The new X-axis DPI is kept from the low 16 bits of wParam. The size is scaled by
                // newDpi / preDpi, multiplying before the integer division, so moving from 96 to
                // 144 DPI turns a 400-pixel width into 400 * 144 / 96 = 600.
                int newDpi = m.WParam.ToInt32() & 0xFFFF;

                // DPI change for adusting position after DPI change
                this.Size = new System.Drawing.Size(this.Width * newDpi / dPIUtility.preDpi, this.Height * newDpi / dPIUtility.preDpi);

                // Each control is passed by ref to a DPIUtility scaling helper together with the
                // new DPI; preDpi still holds the old value at this point.
                dPIUtility.Scale_Button(ref this.FirstButton, newDpi);
                dPIUtility.Scale_Button(ref this.SecondButton, newDpi);
                dPIUtility.Scale_Label(ref this.Heading1, newDpi);
                dPIUtility.Scale_TextBox(ref this.textBoxDescription, newDpi);

                this.Update();

                // Updated last, so the next WM_DPICHANGED scales from this DPI rather than the one
                // at construction.
                dPIUtility.preDpi = newDpi;
            }

            // Every message, including the two handled above, still goes on to the base window
            // procedure.
            base.WndProc(ref m);
        }
        #endregion

        #region Events
        #region Event Handlers
        /// <summary>
        /// To set DialogResult on close
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FirstButton_Click(object sender, System.EventArgs e)
        {
            // On a form shown with ShowDialog, setting DialogResult to anything other than None
            // closes the form and returns this value.
            this.DialogResult = this.m_FristButtonResult;
        }
        /// <summary>
        /// To set DialogResult on close
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SecondButton_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = this.m_SecondButtonReseult;
        }
        /// <summary>
        /// Uncheck the textbox after it gets checked after input from mouse
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBoxDescription_MouseClick(object sender, MouseEventArgs e)
        {
            // The read-only description can still receive a mouse click. Hiding the caret and
            // clearing the selection keeps it looking like static text, and its TabStop of false
            // keeps keyboard focus out.
            HideCaret(this.textBoxDescription.Handle);
            this.textBoxDescription.SelectionLength = 0;
        }
        /// <summary>
        /// Uncheck the textbox after it gets checked after input from mouse
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBoxDescription_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            HideCaret(this.textBoxDescription.Handle);
            this.textBoxDescription.SelectionLength = 0;
        }
        /// <summary>
        /// Uncheck the textbox after it gets checked after input from keyboard
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBoxDescription_DoubleClick(object sender, EventArgs e)
        {
            // Click and DoubleClick are raised for mouse input alongside MouseClick and
            // MouseDoubleClick, so a single click runs two of these handlers with the same effect.
            HideCaret(this.textBoxDescription.Handle);
            this.textBoxDescription.SelectionLength = 0;
        }
        /// <summary>
        /// Uncheck the textbox after it gets checked after input from keyboard
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBoxDescription_Click(object sender, EventArgs e)
        {
            HideCaret(this.textBoxDescription.Handle);
            this.textBoxDescription.SelectionLength = 0;
        }

        /// <summary>
        /// post shown event TOPMOST is being set false
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ErrorDialog_Shown(object sender, EventArgs e)
        {
            // Clearing TopMost after the first display lets other windows cover the dialog again
            // once it has appeared in front.
            this.TopMost = false;
        }

        private void FirstButton_Leave(object sender, EventArgs e)
        {
            // Focus leaving FirstButton, whether by Tab or by a click elsewhere, moves to
            // SecondButton. Together with SecondButton_Leave, this keeps focus on one of the two
            // buttons.
            SecondButton.Focus();
        }
        
        private void SecondButton_Leave(object sender, EventArgs e)
        {
            FirstButton.Focus();
        }
        #endregion
        #endregion

        #region Members
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The buttons are public, unlike the heading and description, so code outside the class
        /// can reach them directly.
        /// </summary>
        public System.Windows.Forms.Button SecondButton;
        public System.Windows.Forms.Button FirstButton;
        private System.Windows.Forms.Label Heading1;
        private System.Windows.Forms.TextBox textBoxDescription;


        protected override void Dispose(bool disposing)
        {
            // The container is disposed only when it exists; base disposal runs in every case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls with designer sizes and positions, which the constructors then
        /// change. Layout is suspended while the controls are added and resumed once at the end,
        /// after which the finished form is passed to MainPage.ApplyBranding_UpdaterDialog.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RaldaRia.ErrorDialog));
            this.SecondButton = new System.Windows.Forms.Button();
            this.FirstButton = new System.Windows.Forms.Button();
            this.Heading1 = new System.Windows.Forms.Label();
            this.textBoxDescription = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // SecondButton
            // 
            this.SecondButton.Font = new System.Drawing.Font("Segoe UI Symbol", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SecondButton.Location = new System.Drawing.Point(260, 82);
            this.SecondButton.Name = "SecondButton";
            this.SecondButton.Size = new System.Drawing.Size(104, 26);
            this.SecondButton.TabIndex = 0;
            this.SecondButton.UseVisualStyleBackColor = true;
            this.SecondButton.Click += new System.EventHandler(this.SecondButton_Click);
            this.SecondButton.Leave += new System.EventHandler(this.SecondButton_Leave);
            // 
            // FirstButton
            // 
            this.FirstButton.Font = new System.Drawing.Font("Segoe UI Symbol", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FirstButton.Location = new System.Drawing.Point(148, 82);
            this.FirstButton.Name = "FirstButton";
            this.FirstButton.Size = new System.Drawing.Size(104, 26);
            this.FirstButton.TabIndex = 3;
            this.FirstButton.UseVisualStyleBackColor = true;
            this.FirstButton.Click += new System.EventHandler(this.FirstButton_Click);
            this.FirstButton.Leave += new System.EventHandler(this.FirstButton_Leave);
            // 
            // Heading1
            // 
            this.Heading1.AutoSize = true;
            this.Heading1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Heading1.Location = new System.Drawing.Point(12, 9);
            this.Heading1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.Heading1.Name = "Heading1";
            this.Heading1.Size = new System.Drawing.Size(52, 18);
            this.Heading1.TabIndex = 6;
            this.Heading1.Text = "label1";
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.BackColor = System.Drawing.SystemColors.Control;
            this.textBoxDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxDescription.Location = new System.Drawing.Point(16, 46);
            this.textBoxDescription.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxDescription.Multiline = true;
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.ReadOnly = true;
            this.textBoxDescription.Size = new System.Drawing.Size(338, 28);
            this.textBoxDescription.TabIndex = 7;
            this.textBoxDescription.TabStop = false;
            this.textBoxDescription.DoubleClick += new System.EventHandler(this.textBoxDescription_DoubleClick);
            this.textBoxDescription.Click += new System.EventHandler(this.textBoxDescription_Click);
            this.textBoxDescription.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.textBoxDescription_MouseDoubleClick);
            this.textBoxDescription.MouseClick += new System.Windows.Forms.MouseEventHandler(this.textBoxDescription_MouseClick);
            // 
            // ErrorDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(377, 119);
            this.Controls.Add(this.textBoxDescription);
            this.Controls.Add(this.Heading1);
            this.Controls.Add(this.FirstButton);
            this.Controls.Add(this.SecondButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.Shown += new System.EventHandler(this.ErrorDialog_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

            // apply branding on form.
            RaldaRia.MainPage.ApplyBranding_UpdaterDialog(this, null, false);

        }
        #endregion


    }
}
