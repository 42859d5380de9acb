/*
 * Runs one diagnostic session in a single window. The user picks a verbosity and starts tracing; a
 * later press stops it, collects and uploads logs in the background, and then offers to save them.
 * The click handler flips a static flag that decides whether a press starts or stops. StartTracing
 * raises four logging switches through LogManager, and StopTracing undoes only those it raised
 * once collection ends. The status held by the shared Tracing instance decides whether closing the
 * window asks for confirmation.
 */
using Rem.BusinessLogic;
using Rem.DiagReportPage;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Logging;
using BrandingHelperUI;
using BrandingHelper;

namespace DiagnosticTool
{
    using static BrandingHelper.BrandingHelper;

    public class DiagnosticToolForm : Form
    {
        #region Members
        /// <summary>
        /// Each of these four flags records whether that logging switch was already on before
        /// EnableLogging ran. DisableLogging uses them to turn off only the switches this form
        /// turned on, leaving a setting the user already had in place.
        /// </summary>
        private bool isAutoUpdateLoggingEnabledByDefault;
        private bool isSelfServiceLoggingEnabledByDefault;
        private bool isAuthManagerLoggingEnabledByDefault;
        private bool isReceiverLoggingEnabledByDefault;
        /// <summary>
        /// Flipped on every accepted press and never reset elsewhere, so odd presses start a
        /// session and even presses stop it.
        /// </summary>
        private static bool m_bStartTracing;    // Specify whether a new tracing session should start
        private Tracing tracing;
        private static int m_originalStartButtonLocation;
        private static int m_originalFormHeight;
        #endregion

        #region Initialization
        public DiagnosticToolForm()
        {
            InitializeComponent();
            InitializeComponentText();
            tracing = Tracing.Instance;  // Initialize the tracing class
        }

        private void InitializeComponentText()
        {
            // Replace non UI text with resource stream variables
            Text = DiagnosticTool.Properties.Resources.HeaderString;
            DescriptionTextBox.Text = DiagnosticTool.Properties.Resources.FirstPageDescriptionString1;
            ExplainTextBox.Text = DiagnosticTool.Properties.Resources.FirstPageDescriptionString2;
            TraceLevelLabel.Text = DiagnosticTool.Properties.Resources.TraceLevelString;
            StartTracingButton.Text = DiagnosticTool.Properties.Resources.StartTracingString;
            SaveLogButton.Text = DiagnosticTool.Properties.Resources.SaveLogString;
            m_originalStartButtonLocation = StartTracingButton.Location.Y;
            // Captured before anything hides the divider, so ResizeForm can return to this height
            // after a session.
            m_originalFormHeight = Height;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            BrandingHelperUI.BrandingHelperUI.ApplyBranding(this, false, false);
            // The divider starts hidden in the designer, so this first call opens the form at the
            // shorter height.
            ResizeForm();
            AutoResizeVerbosityComboBox();
        }

        private void AutoResizeVerbosityComboBox()
        {
            object[] comboboxObjects = new object[VerbosityLevelBox.Items.Count];
            VerbosityLevelBox.Items.CopyTo(comboboxObjects, 0);
            // Width is the widest item's rendered text in the box font plus 40 pixels; a widest
            // item measuring 72 gives 112. Max would throw on an empty list, but
            // InitializeComponent always adds three items.
            VerbosityLevelBox.Width = comboboxObjects.Select(obj => TextRenderer.MeasureText(VerbosityLevelBox.GetItemText(obj), VerbosityLevelBox.Font).Width)
                                                      .Max() + 40;
        }
        #endregion

        #region Private Methods
        private void ResizeForm()
        {
            // With the divider hidden, the client area is cut at the divider's top edge, which
            // hides the save button and time label below it. With the divider shown, the height
            // recorded at startup comes back.
            ClientSize = new Size(ClientSize.Width, LineLabel.Visible ? m_originalFormHeight : LineLabel.Location.Y);
            Refresh();
        }

        /// <summary>
        /// StartStopLogging decides whether the press is accepted. Only then are the lower controls
        /// hidden and the flag flipped, so a refused press leaves both the screen and the flag
        /// unchanged.
        /// </summary>
        private void StartTracingButton_Click(object sender, EventArgs e)
        {
            // After a save the status returns to in progress and the package is marked not ready,
            // so the new session is not treated as already saved when the window closes.
            if (tracing.TraceStatus == EnumClass.TraceStatusEnum.SAVED)
            {
                tracing.TraceStatus = EnumClass.TraceStatusEnum.IN_PROGRESS;
                tracing.IsPackageReady = false;
            }

            if (tracing.StartStopLogging(VerbosityLevelBox.SelectedItem))
            {
                LineLabel.Visible = false;
                SaveLogButton.Visible = false;
                LastTraceTimeLabel.Visible = false;

                m_bStartTracing = !m_bStartTracing;
                if (m_bStartTracing)
                {
                    StartTracing();
                }
                else
                {
                    // The task is discarded, so this handler returns at once and the resize below
                    // runs while collection is still going.
                    _ = StopTracing();
                }
                ResizeForm();
            }
        }

        private void StartTracing()
        {
            panel2.Visible = false;
            spinnerPanel.Visible = true;
            SaveLogButton.Enabled = false;
            StartTracingButton.Text = DiagnosticTool.Properties.Resources.StopTracingString;
            CollectionLabel.Text = DiagnosticTool.Properties.Resources.TracingProgressString;
            DescriptionTextBox.Text = DiagnosticTool.Properties.Resources.StopPageDescriptionString1;
            ExplainTextBox.Text = DiagnosticTool.Properties.Resources.StopPageDescriptionString2;

            EnableLogging();
        }

        /// <summary>
        /// Hiding the start button blocks a second press during the upload. Task.Run keeps the
        /// window responsive, and the await resumes on the form's thread, so the calls after it can
        /// touch controls. A failure is only logged; the screen and the switches are restored
        /// either way.
        /// </summary>
        private async Task StopTracing()
        {
            DescriptionTextBox.Text = DiagnosticTool.Properties.Resources.StopPageDescriptionString1;
            ExplainTextBox.Visible = false;
            CollectionLabel.Text = DiagnosticTool.Properties.Resources.CollectingString;
            StartTracingButton.Visible = false;

            try
            {
                await Task.Run(() => tracing.CollectUpload());
            }
            catch (Exception ex)
            {
                IncidentLog.AddInfo(nameof(StopTracing), "Log collection failed: {0}", ex.Message);
            }

            CompletedCollection();
            // Runs after the screen is restored, so the raised switches stay on for the whole
            // collection.
            DisableLogging();
        }

        private void CompletedCollection()
        {
            ExplainTextBox.Visible = true;
            DescriptionTextBox.Text = DiagnosticTool.Properties.Resources.FirstPageDescriptionString1;
            ExplainTextBox.Text = DiagnosticTool.Properties.Resources.FirstPageDescriptionString2;
            spinnerPanel.Visible = false;
            panel2.Visible = true;
            StartTracingButton.Visible = true;
            StartTracingButton.Text = DiagnosticTool.Properties.Resources.StartTracingString;
            LastTraceTimeLabel.Visible = true;
            LineLabel.Visible = true;
            // The text is the localized prefix, a space, and the current local time in the current
            // culture's default format.
            LastTraceTimeLabel.Text = DiagnosticTool.Properties.Resources.LastTracingString + " " + DateTime.Now.ToLocalTime().ToString();
            SaveLogButton.Visible = true;
            ControlBox = true;
            SaveLogButton.Enabled = true;
            ResizeForm();
        }

        /// <summary>
        /// Only a successful save marks the session as saved. A cancelled or failed save leaves the
        /// status alone, so closing still prompts.
        /// </summary>
        private void SaveLogButton_Click(object sender, EventArgs e)
        {
            // Open save file dialog
            if (tracing.SaveFile())
            {
                tracing.TraceStatus = EnumClass.TraceStatusEnum.SAVED;
            }
        }

        /// <summary>
        /// Two prompts are checked in order. A running persistent trace from DiagReportModel comes
        /// first, and answering Yes stops it before the window closes. Otherwise, any status other
        /// than not started or saved means unsaved results. Answering No to either prompt sets
        /// Cancel and keeps the window open.
        /// </summary>
        private void DiagnosticToolForm_Closing(object sender, FormClosingEventArgs e)
        {
            IncidentLog.AddInfo(MethodBase.GetCurrentMethod().Name, "Exiting application ...");
            PersistentCDFTracing cdfContext = DiagReportModel.Instance.CDFTracing;

            if (cdfContext != null && cdfContext.IsRunning)
            {
                IncidentLog.AddInfo(MethodBase.GetCurrentMethod().Name, "Trace job exists for session {0}", "Obrotro-Receiver-Log");
                DialogResult dialogResult = MessageBox.Show(DiagnosticTool.Properties.Resources.TraceExitString1, BrandName, MessageBoxButtons.YesNo);
                if (dialogResult == DialogResult.No)
                {
                    e.Cancel = true;
                }
                else
                {
                    cdfContext.Stop();
                }
            }
            else if (tracing.TraceStatus != EnumClass.TraceStatusEnum.NOT_STARTED && tracing.TraceStatus != EnumClass.TraceStatusEnum.SAVED)
            {
                DialogResult dialogResult = MessageBox.Show(DiagnosticTool.Properties.Resources.TraceExitString2, BrandName, MessageBoxButtons.YesNo);
                if (dialogResult == DialogResult.No)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// The selected index is cast to CdfTraceLevel, so list order must match the enum's numeric
        /// values: indexes 0, 1 and 2 become the members with those values. The handler is attached
        /// after the designer selects index 1, so that initial selection never calls
        /// SettingsChanged.
        /// </summary>
        private void ChangeVerbositySetting(object sender, EventArgs e)
        {
            string currentCDFTraceLevel = ((CdfTraceLevel)VerbosityLevelBox.SelectedIndex).ToString();
            this.tracing.SettingsChanged(currentCDFTraceLevel);
        }

        /// <summary>
        /// For each switch, the current state is stored before anything is written, and only a
        /// switch that is off gets turned on. The Update results are ignored, so a switch that
        /// could not be written, such as one needing administrator rights, simply stays off.
        /// </summary>
        private void EnableLogging()
        {
            isAutoUpdateLoggingEnabledByDefault = LogManager.IsAutoUpdateLoggingEnabled();
            if (!isAutoUpdateLoggingEnabledByDefault)
            {
                LogManager.UpdateAutoUpdateLogging(true);
            }

            isSelfServiceLoggingEnabledByDefault = LogManager.IsSelfServiceLoggingEnabled();
            if (!isSelfServiceLoggingEnabledByDefault)
            {
                LogManager.UpdateSelfServiceLogging(true);
            }

            isAuthManagerLoggingEnabledByDefault = LogManager.IsAuthManagerLoggingEnabled();
            if (!isAuthManagerLoggingEnabledByDefault)
            {
                LogManager.UpdateAuthManagerLogging(true);
            }

            isReceiverLoggingEnabledByDefault = LogManager.IsReceiverLoggingEnabled();
            if (!isReceiverLoggingEnabledByDefault)
            {
                LogManager.UpdateReceiverLogging(true);
            }
        }

        /// <summary>
        /// Mirror of EnableLogging: a switch is turned off only if it was off when tracing started.
        /// </summary>
        private void DisableLogging()
        {
            if (!isAutoUpdateLoggingEnabledByDefault)
            {
                LogManager.UpdateAutoUpdateLogging(false);
            }

            if (!isSelfServiceLoggingEnabledByDefault)
            {
                LogManager.UpdateSelfServiceLogging(false);
            }

            if (!isAuthManagerLoggingEnabledByDefault)
            {
                LogManager.UpdateAuthManagerLogging(false);
            }

            if (!isReceiverLoggingEnabledByDefault)
            {
                LogManager.UpdateReceiverLogging(false);
            }
        }

        /// <summary>
        /// Each hover handler swaps in a second color, and each leave handler restores the values
        /// set in InitializeComponent, so the two must stay in step.
        /// </summary>
        private void StartTracingButton_MouseHover(object sender, EventArgs e)
        {
            StartTracingButton.BackColor = Color.FromArgb(0, 84, 99);
        }
        private void StartTracingButton_MouseLeave(object sender, EventArgs e)
        {
            StartTracingButton.BackColor = Color.FromArgb(5, 117, 138);
        }
        private void SaveLogButton_MouseHover(object sender, EventArgs e)
        {
            SaveLogButton.FlatAppearance.BorderColor = Color.FromArgb(0, 84, 99);
            SaveLogButton.ForeColor = Color.FromArgb(0, 84, 99);
        }
        private void SaveLogButton_MouseLeave(object sender, EventArgs e)
        {
            SaveLogButton.FlatAppearance.BorderColor = Color.FromArgb(5, 117, 138);
            SaveLogButton.ForeColor = Color.FromArgb(5, 117, 138);
        }

        #endregion

        #region Component Inits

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
        /// Builds every control, fills the verbosity list with three items and preselects index 1,
        /// then attaches the handlers. Layout is suspended around the setup so positions apply in
        /// one pass.
        /// </summary>
        private void InitializeComponent()
        {
            this.DescriptionTextBox = new System.Windows.Forms.TextBox();
            this.ExplainTextBox = new System.Windows.Forms.TextBox();
            this.VerbosityLevelBox = new System.Windows.Forms.ComboBox();
            this.StartTracingButton = new System.Windows.Forms.Button();
            this.LastTraceTimeLabel = new System.Windows.Forms.Label();
            this.LineLabel = new System.Windows.Forms.Label();
            this.SaveLogButton = new System.Windows.Forms.Button();
            this.spinnerPanel = new System.Windows.Forms.Panel();
            this.CollectionLabel = new System.Windows.Forms.Label();
            this.circularProgressBar1 = new CircularProgressBar.CircularProgressBar();
            this.panel2 = new System.Windows.Forms.Panel();
            this.TraceLevelLabel = new System.Windows.Forms.Label();
            this.spinnerPanel.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // DescriptionTextBox
            // 
            this.DescriptionTextBox.BackColor = System.Drawing.SystemColors.HighlightText;
            this.DescriptionTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.DescriptionTextBox.Font = new System.Drawing.Font("Segoe UI", 12.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DescriptionTextBox.Location = new System.Drawing.Point(16, 10);
            this.DescriptionTextBox.Margin = new System.Windows.Forms.Padding(2);
            this.DescriptionTextBox.Multiline = true;
            this.DescriptionTextBox.Name = "DescriptionTextBox";
            this.DescriptionTextBox.ReadOnly = true;
            this.DescriptionTextBox.Size = new System.Drawing.Size(517, 50);
            this.DescriptionTextBox.TabIndex = 2;
            this.DescriptionTextBox.TabStop = false;
            // 
            // ExplainTextBox
            // 
            this.ExplainTextBox.BackColor = System.Drawing.SystemColors.HighlightText;
            this.ExplainTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ExplainTextBox.Font = new System.Drawing.Font("Segoe UI", 12.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ExplainTextBox.Location = new System.Drawing.Point(16, 130);
            this.ExplainTextBox.Margin = new System.Windows.Forms.Padding(2);
            this.ExplainTextBox.Multiline = true;
            this.ExplainTextBox.Name = "ExplainTextBox";
            this.ExplainTextBox.ReadOnly = true;
            this.ExplainTextBox.Size = new System.Drawing.Size(517, 50);
            this.ExplainTextBox.TabIndex = 2;
            this.ExplainTextBox.TabStop = false;
            // 
            // VerbosityLevelBox
            // 
            this.VerbosityLevelBox.Font = new System.Drawing.Font("Segoe UI", 12.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.VerbosityLevelBox.FormattingEnabled = true;
            this.VerbosityLevelBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.VerbosityLevelBox.Items.AddRange(new object[] {
            DiagnosticTool.Properties.Resources.TraceLevelLowString,
            DiagnosticTool.Properties.Resources.TraceLevelMediumString,
            DiagnosticTool.Properties.Resources.TraceLevelVerboseString});
            this.VerbosityLevelBox.SelectedIndex = 1;
            this.VerbosityLevelBox.Location = new System.Drawing.Point(10, 32);
            this.VerbosityLevelBox.Margin = new System.Windows.Forms.Padding(2);
            this.VerbosityLevelBox.Name = "VerbosityLevelBox";
            this.VerbosityLevelBox.Size = new System.Drawing.Size(118, 24);
            this.VerbosityLevelBox.TabIndex = 0;
            this.VerbosityLevelBox.SelectedIndexChanged += new System.EventHandler(this.ChangeVerbositySetting);
            // 
            // StartTracingButton
            // 
            this.StartTracingButton.BackColor = System.Drawing.Color.FromArgb(5, 117, 138);
            this.StartTracingButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.StartTracingButton.Font = new System.Drawing.Font("Segoe UI", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.StartTracingButton.ForeColor = System.Drawing.Color.White;
            this.StartTracingButton.Location = new System.Drawing.Point(19, 181);
            this.StartTracingButton.Margin = new System.Windows.Forms.Padding(2);
            this.StartTracingButton.Name = "StartTracingButton";
            this.StartTracingButton.AutoSize = true;
            this.StartTracingButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.StartTracingButton.TabIndex = 1;
            this.StartTracingButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.StartTracingButton.UseVisualStyleBackColor = true;
            this.StartTracingButton.Click += new System.EventHandler(this.StartTracingButton_Click);
            this.StartTracingButton.MouseHover += new System.EventHandler(this.StartTracingButton_MouseHover);
            this.StartTracingButton.MouseLeave += new System.EventHandler(this.StartTracingButton_MouseLeave);
            // 
            // LastTraceTimeLabel
            // 
            this.LastTraceTimeLabel.AutoSize = true;
            this.LastTraceTimeLabel.Font = new System.Drawing.Font("Segoe UI", 12.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LastTraceTimeLabel.Location = new System.Drawing.Point(16, 290);
            this.LastTraceTimeLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.LastTraceTimeLabel.Name = "LastTraceTimeLabel";
            this.LastTraceTimeLabel.Size = new System.Drawing.Size(0, 17);
            this.LastTraceTimeLabel.TabIndex = 6;
            this.LastTraceTimeLabel.Visible = false;
            // 
            // LineLabel
            // 
            this.LineLabel.BackColor = System.Drawing.SystemColors.Control;
            this.LineLabel.Location = new System.Drawing.Point(16, 262);
            this.LineLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.LineLabel.Name = "LineLabel";
            this.LineLabel.Size = new System.Drawing.Size(538, 2);
            this.LineLabel.TabIndex = 10;
            this.LineLabel.Visible = false;
            // 
            // SaveLogButton
            // 
            this.SaveLogButton.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(5, 117, 138);
            this.SaveLogButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.SaveLogButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.SaveLogButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.SaveLogButton.Font = new System.Drawing.Font("Segoe UI", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SaveLogButton.ForeColor = System.Drawing.Color.FromArgb(5, 117, 138);
            this.SaveLogButton.Location = new System.Drawing.Point(18, 319);
            this.SaveLogButton.Margin = new System.Windows.Forms.Padding(2);
            this.SaveLogButton.Name = "SaveLogButton";
            this.SaveLogButton.AutoSize = true;
            this.SaveLogButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.SaveLogButton.TabIndex = 11;
            this.SaveLogButton.UseVisualStyleBackColor = true;
            this.SaveLogButton.Visible = false;
            this.SaveLogButton.Click += new System.EventHandler(this.SaveLogButton_Click);
            this.SaveLogButton.MouseHover += new System.EventHandler(this.SaveLogButton_MouseHover);
            this.SaveLogButton.MouseLeave += new System.EventHandler(this.SaveLogButton_MouseLeave);
            // 
            // spinnerPanel
            // 
            this.spinnerPanel.Controls.Add(this.CollectionLabel);
            this.spinnerPanel.Controls.Add(this.circularProgressBar1);
            this.spinnerPanel.Location = new System.Drawing.Point(19, 55);
            this.spinnerPanel.Margin = new System.Windows.Forms.Padding(2);
            this.spinnerPanel.Name = "spinnerPanel";
            this.spinnerPanel.Size = new System.Drawing.Size(544, 43);
            this.spinnerPanel.TabIndex = 12;
            this.spinnerPanel.Visible = false;
            // 
            // CollectionLabel
            // 
            this.CollectionLabel.AutoSize = true;
            this.CollectionLabel.Font = new System.Drawing.Font("Segoe UI", 12.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CollectionLabel.Location = new System.Drawing.Point(52, 13);
            this.CollectionLabel.Name = "CollectionLabel";
            this.CollectionLabel.Size = new System.Drawing.Size(46, 18);
            this.CollectionLabel.TabIndex = 1;
            this.CollectionLabel.Text = "label1";
            // 
            // circularProgressBar1
            // 
            this.circularProgressBar1.AnimationFunction = WinFormAnimation.KnownAnimationFunctions.Liner;
            this.circularProgressBar1.AnimationSpeed = 500;
            this.circularProgressBar1.BackColor = System.Drawing.Color.Transparent;
            this.circularProgressBar1.Font = new System.Drawing.Font("Segoe UI", 72F, System.Drawing.FontStyle.Bold);
            this.circularProgressBar1.ForeColor = System.Drawing.Color.White;
            this.circularProgressBar1.InnerColor = System.Drawing.Color.White;
            this.circularProgressBar1.InnerMargin = 2;
            this.circularProgressBar1.InnerWidth = -1;
            this.circularProgressBar1.Location = new System.Drawing.Point(0, 3);
            this.circularProgressBar1.MarqueeAnimationSpeed = 2000;
            this.circularProgressBar1.Name = "circularProgressBar1";
            this.circularProgressBar1.OuterColor = System.Drawing.Color.White;
            this.circularProgressBar1.OuterMargin = -25;
            this.circularProgressBar1.OuterWidth = 26;
            this.circularProgressBar1.ProgressColor = System.Drawing.Color.FromArgb(32, 113, 197);
            this.circularProgressBar1.ProgressWidth = 1;
            this.circularProgressBar1.SecondaryFont = new System.Drawing.Font("Segoe UI", 36F);
            this.circularProgressBar1.Size = new System.Drawing.Size(35, 35);
            this.circularProgressBar1.StartAngle = 270;
            this.circularProgressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.circularProgressBar1.SubscriptColor = System.Drawing.Color.FromArgb(166, 166, 166);
            this.circularProgressBar1.SubscriptMargin = new System.Windows.Forms.Padding(10, -35, 0, 0);
            this.circularProgressBar1.SubscriptText = ".23";
            this.circularProgressBar1.SuperscriptColor = System.Drawing.Color.FromArgb(166, 166, 166);
            this.circularProgressBar1.SuperscriptMargin = new System.Windows.Forms.Padding(10, 35, 0, 0);
            this.circularProgressBar1.SuperscriptText = "°C";
            this.circularProgressBar1.TabIndex = 0;
            this.circularProgressBar1.TextMargin = new System.Windows.Forms.Padding(8, 8, 0, 0);
            this.circularProgressBar1.Value = 68;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.TraceLevelLabel);
            this.panel2.Controls.Add(this.VerbosityLevelBox);
            this.panel2.Location = new System.Drawing.Point(10, 51);
            this.panel2.Margin = new System.Windows.Forms.Padding(2);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(544, 65);
            this.panel2.TabIndex = 13;
            // 
            // TraceLevelLabel
            // 
            this.TraceLevelLabel.AutoSize = true;
            this.TraceLevelLabel.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TraceLevelLabel.Location = new System.Drawing.Point(6, 9);
            this.TraceLevelLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.TraceLevelLabel.Name = "TraceLevelLabel";
            this.TraceLevelLabel.Size = new System.Drawing.Size(0, 16);
            this.TraceLevelLabel.TabIndex = 1;
            // 
            // DiagnosticToolForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.HighlightText;
            this.ClientSize = new System.Drawing.Size(570, 368);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.SaveLogButton);
            this.Controls.Add(this.LineLabel);
            this.Controls.Add(this.DescriptionTextBox);
            this.Controls.Add(this.ExplainTextBox);
            this.Controls.Add(this.LastTraceTimeLabel);
            this.Controls.Add(this.StartTracingButton);
            this.Controls.Add(this.spinnerPanel);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.Name = "DiagnosticToolForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DiagnosticToolForm_Closing);
            this.spinnerPanel.ResumeLayout(false);
            this.spinnerPanel.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Decalarations
        private System.ComponentModel.IContainer components;
        private ComboBox VerbosityLevelBox;
        private Button StartTracingButton;
        private Label LastTraceTimeLabel;
        private TextBox DescriptionTextBox;
        private TextBox ExplainTextBox;
        private Label LineLabel;
        private Button SaveLogButton;
        private Panel spinnerPanel;
        private Panel panel2;
        private Label TraceLevelLabel;
        private CircularProgressBar.CircularProgressBar circularProgressBar1;
        private Label CollectionLabel;
		#endregion
	}
}
