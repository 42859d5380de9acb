using System.Drawing;
using System.Windows.Forms;
using NativeReceiverUpdaterHelper;

namespace PrefPanel
{
  public partial class AutoUpdate
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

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

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoUpdate));
      this.UpdateSettingsLabel = new System.Windows.Forms.Label();
      this.radioButtonYes = new System.Windows.Forms.RadioButton();
      this.radioButtonNo = new System.Windows.Forms.RadioButton();
      this.panel1 = new System.Windows.Forms.Panel();
      this.UpdatePrefLabel = new System.Windows.Forms.Label();
      this.rB_AdminSettings = new System.Windows.Forms.RadioButton();
      this.warningLabel = new System.Windows.Forms.Label();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.linkLabel_Policy = new System.Windows.Forms.LinkLabel();
      this.btnSave = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.channelSelectionPanel = new System.Windows.Forms.Panel();
      this.label_GALRIZOStatus1 = new System.Windows.Forms.Label();
      this.linkLabel_here = new System.Windows.Forms.LinkLabel();
      this.label_GALRIZOStatus = new System.Windows.Forms.Label();
      this.progressBar1 = new System.Windows.Forms.ProgressBar();
      this.learnMoreLabel = new System.Windows.Forms.LinkLabel();
      this.channelCautionLabel = new System.Windows.Forms.Label();
      this.channelDescriptionLabel = new System.Windows.Forms.Label();
      this.updateChannelsDropdown = new System.Windows.Forms.ComboBox();
      this.selectChannelLabel = new System.Windows.Forms.Label();
      this.footerPanel = new System.Windows.Forms.Panel();
      this.separatorLine = new System.Windows.Forms.Label();
      this.panel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.channelSelectionPanel.SuspendLayout();
      this.footerPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // UpdateSettingsLabel
      // 
      this.UpdateSettingsLabel.AutoSize = true;
      this.UpdateSettingsLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.UpdateSettingsLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
      this.UpdateSettingsLabel.Location = new System.Drawing.Point(9, 9);
      this.UpdateSettingsLabel.Name = "UpdateSettingsLabel";
      this.UpdateSettingsLabel.Size = new System.Drawing.Size(132, 21);
      this.UpdateSettingsLabel.TabIndex = 0;
      this.UpdateSettingsLabel.Text = global::PrefPanel.Properties.Resources.AutoUpdate_label2_text;
      // 
      // radioButtonYes
      // 
      this.radioButtonYes.AutoSize = true;
      this.radioButtonYes.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.radioButtonYes.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
      this.radioButtonYes.Location = new System.Drawing.Point(34, 69);
      this.radioButtonYes.Name = "radioButtonYes";
      this.radioButtonYes.Size = new System.Drawing.Size(94, 17);
      this.radioButtonYes.TabIndex = 1;
      this.radioButtonYes.TabStop = true;
      this.radioButtonYes.Text = global::PrefPanel.Properties.Resources.AutoUpdate_radioButtonYes_text;
      this.radioButtonYes.UseVisualStyleBackColor = true;
      this.radioButtonYes.CheckedChanged += new System.EventHandler(this.radioButtonYes_CheckedChanged);
      // 
      // radioButtonNo
      // 
      this.radioButtonNo.AutoSize = true;
      this.radioButtonNo.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.radioButtonNo.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
      this.radioButtonNo.Location = new System.Drawing.Point(34, 95);
      this.radioButtonNo.Name = "radioButtonNo";
      this.radioButtonNo.Size = new System.Drawing.Size(125, 17);
      this.radioButtonNo.TabIndex = 2;
      this.radioButtonNo.TabStop = true;
      this.radioButtonNo.Text = global::PrefPanel.Properties.Resources.AutoUpdate_radioButtonNo_text;
      this.radioButtonNo.UseVisualStyleBackColor = true;
      this.radioButtonNo.CheckedChanged += new System.EventHandler(this.radioButtonNo_CheckedChanged);
      // 
      // panel1
      // 
      this.panel1.BackColor = System.Drawing.Color.Transparent;
      this.panel1.Controls.Add(this.UpdatePrefLabel);
      this.panel1.Controls.Add(this.rB_AdminSettings);
      this.panel1.Controls.Add(this.warningLabel);
      this.panel1.Controls.Add(this.radioButtonYes);
      this.panel1.Controls.Add(this.UpdateSettingsLabel);
      this.panel1.Controls.Add(this.pictureBox1);
      this.panel1.Controls.Add(this.radioButtonNo);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel1.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.panel1.Location = new System.Drawing.Point(0, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(494, 172);
      this.panel1.TabIndex = 3;
      // 
      // UpdatePrefLabel
      // 
      this.UpdatePrefLabel.AutoSize = true;
      this.UpdatePrefLabel.Location = new System.Drawing.Point(23, 44);
      this.UpdatePrefLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.UpdatePrefLabel.Name = "UpdatePrefLabel";
      this.UpdatePrefLabel.Size = new System.Drawing.Size(296, 13);
      this.UpdatePrefLabel.TabIndex = 7;
      this.UpdatePrefLabel.Text = global::PrefPanel.Properties.Resources.AutoUpdate_label1_text;
      // 
      // rB_AdminSettings
      // 
      this.rB_AdminSettings.AutoSize = true;
      this.rB_AdminSettings.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.rB_AdminSettings.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
      this.rB_AdminSettings.Location = new System.Drawing.Point(34, 117);
      this.rB_AdminSettings.Margin = new System.Windows.Forms.Padding(2);
      this.rB_AdminSettings.Name = "rB_AdminSettings";
      this.rB_AdminSettings.Size = new System.Drawing.Size(209, 17);
      this.rB_AdminSettings.TabIndex = 6;
      this.rB_AdminSettings.TabStop = true;
      this.rB_AdminSettings.Text = global::PrefPanel.Properties.Resources.AutoUpdate_rB_AdminSettings_text;
      this.rB_AdminSettings.UseVisualStyleBackColor = true;
      // 
      // warningLabel
      // 
      this.warningLabel.AutoSize = true;
      this.warningLabel.Font = new System.Drawing.Font("Segoe UI", 8F);
      this.warningLabel.ForeColor = System.Drawing.Color.Black;
      this.warningLabel.Location = new System.Drawing.Point(65, 148);
      this.warningLabel.Name = "warningLabel";
      this.warningLabel.Size = new System.Drawing.Size(332, 13);
      this.warningLabel.TabIndex = 5;
      this.warningLabel.Text = global::PrefPanel.Properties.Resources.AutoUpdate_warningLabel_text;
      // 
      // pictureBox1
      // 
      this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
      this.pictureBox1.Location = new System.Drawing.Point(26, 139);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new System.Drawing.Size(33, 31);
      this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
      this.pictureBox1.TabIndex = 4;
      this.pictureBox1.TabStop = false;
      // 
      // linkLabel_Policy
      // 
      this.linkLabel_Policy.AutoSize = true;
      this.linkLabel_Policy.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.linkLabel_Policy.LinkColor = System.Drawing.Color.RoyalBlue;
      this.linkLabel_Policy.Location = new System.Drawing.Point(10, 226);
      this.linkLabel_Policy.Name = "linkLabel_Policy";
      this.linkLabel_Policy.Size = new System.Drawing.Size(0, 15);
      this.linkLabel_Policy.TabIndex = 3;
      this.linkLabel_Policy.TabStop = true;
      this.linkLabel_Policy.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_Policy_LinkClicked);
      // 
      // btnSave
      // 
      this.btnSave.Location = new System.Drawing.Point(297, 9);
      this.btnSave.Name = "btnSave";
      this.btnSave.Size = new System.Drawing.Size(75, 23);
      this.btnSave.TabIndex = 6;
      this.btnSave.Text = global::PrefPanel.Properties.Resources.AutoUpdate_btnSave_text;
      this.btnSave.UseVisualStyleBackColor = true;
      this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.AutoSize = true;
      this.btnCancel.Location = new System.Drawing.Point(387, 9);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(74, 23);
      this.btnCancel.TabIndex = 7;
      this.btnCancel.Text = global::PrefPanel.Properties.Resources.AutoUpdate_btnCancel_text;
      this.btnCancel.UseVisualStyleBackColor = true;
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      // 
      // channelSelectionPanel
      // 
      this.channelSelectionPanel.Controls.Add(this.label_GALRIZOStatus1);
      this.channelSelectionPanel.Controls.Add(this.linkLabel_here);
      this.channelSelectionPanel.Controls.Add(this.label_GALRIZOStatus);
      this.channelSelectionPanel.Controls.Add(this.progressBar1);
      this.channelSelectionPanel.Controls.Add(this.learnMoreLabel);
      this.channelSelectionPanel.Controls.Add(this.channelCautionLabel);
      this.channelSelectionPanel.Controls.Add(this.channelDescriptionLabel);
      this.channelSelectionPanel.Controls.Add(this.updateChannelsDropdown);
      this.channelSelectionPanel.Controls.Add(this.selectChannelLabel);
      this.channelSelectionPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.channelSelectionPanel.Location = new System.Drawing.Point(0, 172);
      this.channelSelectionPanel.Name = "channelSelectionPanel";
      this.channelSelectionPanel.Size = new System.Drawing.Size(494, 150);
      this.channelSelectionPanel.TabIndex = 8;
      // 
      // label_GALRIZOStatus1
      // 
      this.label_GALRIZOStatus1.AutoSize = true;
      this.label_GALRIZOStatus1.Location = new System.Drawing.Point(31, 72);
      this.label_GALRIZOStatus1.Name = "label_GALRIZOStatus1";
      this.label_GALRIZOStatus1.Size = new System.Drawing.Size(0, 13);
      this.label_GALRIZOStatus1.TabIndex = 8;
      // 
      // linkLabel_here
      // 
      this.linkLabel_here.AutoSize = true;
      this.linkLabel_here.Location = new System.Drawing.Point(72, 72);
      this.linkLabel_here.Name = "linkLabel_here";
      this.linkLabel_here.Size = new System.Drawing.Size(0, 13);
      this.linkLabel_here.TabIndex = 7;
      this.linkLabel_here.TabStop = true;
      this.linkLabel_here.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_here_LinkClicked);
      // 
      // label_GALRIZOStatus
      // 
      this.label_GALRIZOStatus.AutoSize = true;
      this.label_GALRIZOStatus.Location = new System.Drawing.Point(30, 59);
      this.label_GALRIZOStatus.Name = "label_GALRIZOStatus";
      this.label_GALRIZOStatus.Size = new System.Drawing.Size(35, 13);
      this.label_GALRIZOStatus.TabIndex = 6;
      this.label_GALRIZOStatus.Text = "label1";
      // 
      // progressBar1
      // 
      this.progressBar1.Location = new System.Drawing.Point(33, 48);
      this.progressBar1.Name = "progressBar1";
      this.progressBar1.Size = new System.Drawing.Size(428, 10);
      this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
      this.progressBar1.TabIndex = 5;
      // 
      // learnMoreLabel
      // 
      this.learnMoreLabel.AutoSize = true;
      this.learnMoreLabel.Location = new System.Drawing.Point(30, 129);
      this.learnMoreLabel.Name = "learnMoreLabel";
      this.learnMoreLabel.Size = new System.Drawing.Size(60, 13);
      this.learnMoreLabel.TabIndex = 4;
      this.learnMoreLabel.TabStop = true;
      this.learnMoreLabel.Text = "Learn more";
      this.learnMoreLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.learnMoreLabel_LinkClicked);
      // 
      // channelCautionLabel
      // 
      this.channelCautionLabel.AutoSize = true;
      this.channelCautionLabel.Location = new System.Drawing.Point(30, 112);
      this.channelCautionLabel.Name = "channelCautionLabel";
      this.channelCautionLabel.Size = new System.Drawing.Size(259, 13);
      this.channelCautionLabel.TabIndex = 3;
      this.channelCautionLabel.Text = global::PrefPanel.Properties.Resources.AutoUpdateChannelCaution;
      this.channelCautionLabel.Visible = false;
      // 
      // channelDescriptionLabel
      // 
      this.channelDescriptionLabel.AutoSize = true;
      this.channelDescriptionLabel.Location = new System.Drawing.Point(30, 96);
      this.channelDescriptionLabel.Name = "channelDescriptionLabel";
      this.channelDescriptionLabel.Size = new System.Drawing.Size(207, 13);
      this.channelDescriptionLabel.TabIndex = 2;
      this.channelDescriptionLabel.Text = global::PrefPanel.Properties.Resources.ChannelProdDescription;
      // 
      // updateChannelsDropdown
      // 
      this.updateChannelsDropdown.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.updateChannelsDropdown.FormattingEnabled = true;
      this.updateChannelsDropdown.Location = new System.Drawing.Point(32, 22);
      this.updateChannelsDropdown.Name = "updateChannelsDropdown";
      this.updateChannelsDropdown.Size = new System.Drawing.Size(135, 21);
      this.updateChannelsDropdown.TabIndex = 1;
      this.updateChannelsDropdown.SelectedIndexChanged += new System.EventHandler(this.updateChannelsDropdown_SelectedIndexChanged);
      // 
      // selectChannelLabel
      // 
      this.selectChannelLabel.AutoSize = true;
      this.selectChannelLabel.Location = new System.Drawing.Point(30, 4);
      this.selectChannelLabel.Name = "selectChannelLabel";
      this.selectChannelLabel.Size = new System.Drawing.Size(140, 13);
      this.selectChannelLabel.TabIndex = 0;
      this.selectChannelLabel.Text = global::PrefPanel.Properties.Resources.SelectUpdateChannel;
      // 
      // footerPanel
      // 
      this.footerPanel.Controls.Add(this.separatorLine);
      this.footerPanel.Controls.Add(this.btnCancel);
      this.footerPanel.Controls.Add(this.btnSave);
      this.footerPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.footerPanel.Location = new System.Drawing.Point(0, 322);
      this.footerPanel.Name = "footerPanel";
      this.footerPanel.Size = new System.Drawing.Size(494, 50);
      this.footerPanel.TabIndex = 10;
      // 
      // separatorLine
      // 
      this.separatorLine.BackColor = System.Drawing.SystemColors.ControlText;
      this.separatorLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.separatorLine.Dock = System.Windows.Forms.DockStyle.Top;
      this.separatorLine.Location = new System.Drawing.Point(0, 0);
      this.separatorLine.Name = "separatorLine";
      this.separatorLine.Size = new System.Drawing.Size(494, 1);
      this.separatorLine.TabIndex = 10;
      // 
      // AutoUpdate
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(494, 360);
      this.Controls.Add(this.footerPanel);
      this.Controls.Add(this.channelSelectionPanel);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.linkLabel_Policy);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AutoUpdate";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Load += new System.EventHandler(this.Form1_Load);
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.channelSelectionPanel.ResumeLayout(false);
      this.channelSelectionPanel.PerformLayout();
      this.footerPanel.ResumeLayout(false);
      this.footerPanel.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
      BrandingHelperUI.BrandingHelperUI.ApplyBranding(this, true, true);
    }

    #endregion
    private System.Windows.Forms.Label UpdateSettingsLabel;
    private System.Windows.Forms.RadioButton radioButtonYes;
    private System.Windows.Forms.RadioButton radioButtonNo;
    private Panel panel1;
    private Button btnSave;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.LinkLabel linkLabel_Policy;
    private Label warningLabel;
    private PictureBox pictureBox1;
    private System.Windows.Forms.Label UpdatePrefLabel;
    private System.Windows.Forms.Panel channelSelectionPanel;
    private System.Windows.Forms.Label selectChannelLabel;
    private System.Windows.Forms.ComboBox updateChannelsDropdown;
    private System.Windows.Forms.Label channelDescriptionLabel;
    private System.Windows.Forms.Label channelCautionLabel;
    private System.Windows.Forms.LinkLabel learnMoreLabel;
    private System.Windows.Forms.Panel footerPanel;
    private System.Windows.Forms.Label separatorLine;
    private ProgressBar progressBar1;
    private Label label_GALRIZOStatus;
    private LinkLabel linkLabel_here;
    private Label label_GALRIZOStatus1;
    private System.Windows.Forms.RadioButton rB_AdminSettings;
  }
}
