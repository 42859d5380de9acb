/*
 * A settings dialog for automatic updates: it reads the current policy owner and state when the
 * form loads, reflects them in three radio buttons, and on Save writes the user's choice under the
 * per-user policy registry key and, where the feature manager is on, to the settings stub. When
 * update channels are enabled, the constructor fills the channel list and starts a native
 * validation of the selected channel. The result returns asynchronously as a WM_COPYDATA message
 * to WndProc, which hands it to UpdateValidationStatus on the UI thread and then signals the
 * native side. The constructor must run before Load, because Load reads the channel flag the
 * constructor sets.
 */
using BrandingHelperUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using UpdaterServiceUtility;
using UpdaterServiceUtility.Models;

using Microsoft.Win32;
using NativeReceiverUpdaterHelper;
using System.Threading;
using Settings;
using BrandingHelper;

namespace PrefPanel
{
  public partial class AutoUpdate : Form
  {
    public static readonly int WM_COPYDATA = 0x0004A;  //WM_COPYDATA value from WINUSER.H
    /// <summary>
    /// Sequential layout so the COPYDATASTRUCT that the message's LParam points to can be read
    /// field by field; cbData is the byte count of the block at lpData.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CopyDataStruct   //COPYDATASTRUCT from WINUSER.H
    {
      public IntPtr dwData;
      public int cbData;
      public IntPtr lpData;
    }
    /// <summary>
    /// The members take the values 0 to 3 in declared order; WndProc casts the received int
    /// straight to this enum, so the order must match the sender's.
    /// </summary>
    public enum UPDATER_CHECK_STATUS
    {
      UPDATER_CHECK_COMPLETED_SUCCESS,
      UPDATER_CHECK_COMPLETED_ERROR,
      UPDATER_CHECK_CANCELLED,
      UPDATER_CHECK_NONE
    }

    /// <summary>
    /// Read from the lpData of a WM_COPYDATA message; WndProc accepts it only when cbData equals
    /// this struct's marshalled size, so adding or reordering fields changes which messages are
    /// accepted.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct _UpdaterCheckInfo
    {
      public int updaterCheckStatus;	// one of UPDATER_CHECK_STATUS
      public int dwResult;		// extended info on failure
      public IntPtr hEvent;
    }

    private NativeReceiverUpdaterHelper.IAutoUpdateHelper m_AutoUpdateHelper = new AutoUpdateHelper();
    /// <summary>
    /// Holds the channel Id shown before the latest change, so a cancelled change can be reverted;
    /// stays -1 when channels are disabled.
    /// </summary>
    private int m_OldSelectedValue = -1;
    // Check for updates failure case
    private int CTX_ERROR_CHECKING_UPDATES = -1;

    /// <summary>
    /// The two stubs are created by default and can be replaced through their setters, which only
    /// affect Load and Save if called before those run.
    /// </summary>
    private Settings.IGalretiaSettingsStub _ctxSettingsStub = new CtxSettingsStub();
    private INativeUpdaterHelperStub _nativeUpdaterHelperStub = new NativeUpdaterHelperStub();

    public AutoUpdate()
    {
      // Controls must exist before the channel setup and high-contrast recolouring below touch
      // them.
      InitializeComponent();

      // Runs before Load, so m_bDialogExtendedToSupportChanneling is already final when Load
      // decides whether to lock the Save button.
      ModifyFormWithAutoUpdateChannelConfig(GALRIZOPlatformHelper.GetAutoUpdateChannelsConfig());

      if (SystemInformation.HighContrast)
      {
        this.UpdateSettingsLabel.ForeColor = SystemColors.WindowText;
        this.warningLabel.ForeColor = SystemColors.WindowText;
        this.radioButtonYes.ForeColor = SystemColors.WindowText;
        this.radioButtonNo.ForeColor = SystemColors.WindowText;
        this.panel1.BackColor = SystemColors.Window;
        this.linkLabel_Policy.LinkColor = SystemColors.HotTrack;
      }
      learnMoreLabel.Text = Properties.Resources.CEIPOption_linkLabel_text;

      // False until Load inspects the policy owner; Save uses it to decide what it may write.
      m_bCanUserChangePolicy = false;
      m_bIsStoreAdded = false;
    }

    private void ModifyFormWithAutoUpdateChannelConfig(int channelsConfig)
    {
      // Config is 0 means auto update channels are disabled in UI
      if (channelsConfig == 0)
      {
        // Hiding a top-docked panel lets the footer move up; the form then shrinks by the panel's
        // 150-pixel height, e.g. 360 to 210.
        channelSelectionPanel.Visible = false;
        this.MinimumSize = new System.Drawing.Size(this.Width, this.Height - channelSelectionPanel.Height);
        this.Height = this.Height - channelSelectionPanel.Height;

      }
      else
      {
        List<AutoUpdateChannel> availableChannels;
        AutoUpdateConfigHelper.AutoUpdateConfig().GetAvailableChannels(out availableChannels);

        updateChannelsDropdown.DisplayMember = "Name";
        updateChannelsDropdown.ValueMember = "Id";
        // Binding raises SelectedIndexChanged while the channeling flag is still false, so no
        // warning dialogs appear during setup.
        updateChannelsDropdown.DataSource = availableChannels;
        ResizeAutoUpdateDropDown();
        int configuredAutoUpdateChannel = AutoUpdateConfigHelper.AutoUpdateConfig().GetConfiguredAutoUpdateChannel();

        // Stored channel ids are 1-based, hence the -1 when indexing the channel table; zero or
        // less keeps the first item, and an id missing from the list falls back to index 0.
        if (configuredAutoUpdateChannel > 0)
        {
          var index = updateChannelsDropdown.Items.IndexOf(AutoUpdateChannelingConfig.channels[configuredAutoUpdateChannel - 1]);
          updateChannelsDropdown.SelectedIndex = (index >= 0) ? index : 0;
        }

        m_OldSelectedValue = (int)updateChannelsDropdown.SelectedValue;
        // Set only after the initial selection so later user changes trigger the confirmation
        // prompts.
        m_bDialogExtendedToSupportChanneling = true;
        // Reading Handle creates the window if needed, so the native side has a target for the
        // WM_COPYDATA reply that WndProc handles.
        NativeUpdaterHelper.BootstrapUpdaterValidation(Handle);
        label_GALRIZOStatus.Text = Properties.Resources.Channel_Build_Validate_Text;

      }
    }

    /// <summary>
    /// Called on the UI thread with the native check result; it removes the progress bar and fills
    /// the status labels. Cancelled and none statuses change nothing. The return value is always 0
    /// and is passed back to the native side by WndProc.
    /// </summary>
    public int UpdateValidationStatus(UPDATER_CHECK_STATUS updaterCheckStatus, uint updaterCheckExitcode)
    {
      switch (updaterCheckStatus)
      {
        case UPDATER_CHECK_STATUS.UPDATER_CHECK_COMPLETED_SUCCESS:
          StringBuilder buildVersionToBeInstalled = new StringBuilder(256);
          StringBuilder buildVersionInstalled = new StringBuilder(256);
          // Fills both 256-character buffers with version strings and returns 0 for equal,
          // negative when the installed build is lower, positive when higher, or the error value.
          int versionComparedResult = NativeUpdaterHelper.CompareSelectedChannelVersion(buildVersionInstalled, 256,
                                          buildVersionToBeInstalled, 256);
          // The status label moves up into the row the removed progress bar used.
          int CurrentLocationY = progressBar1.Location.Y;
          progressBar1.Hide();
          progressBar1.Dispose();
          label_GALRIZOStatus.Location = new Point(label_GALRIZOStatus.Location.X, CurrentLocationY);

          // The error value only shows the error text when a version string came back empty;
          // otherwise -1 is negative and falls into the lower-build branch.
          if (CTX_ERROR_CHECKING_UPDATES == versionComparedResult)
          {
            if (String.IsNullOrEmpty(buildVersionInstalled.ToString()) || String.IsNullOrEmpty(buildVersionToBeInstalled.ToString()))
            {
              label_GALRIZOStatus.Text = Properties.Resources.Channel_Build_Validate_Error_Text;
              break;
            }
          }
          if (0 == versionComparedResult)
          {
            label_GALRIZOStatus.Text = Properties.Resources.Channel_Build_UpToDate_Text;
          }
          else if (versionComparedResult < 0)
          {
            label_GALRIZOStatus.Text = string.Format(Properties.Resources.Channel_Build_Lower_Text);
            label_GALRIZOStatus1.Text = string.Format(Properties.Resources.Channel_Build_Lower_Text1);
            linkLabel_here.Text = Properties.Resources.Channel_hyperlink_here;
            // Example: with the bar at Y 48 and a 13-pixel status label, the second line goes at Y
            // 61 and the link sits right after its text on the same row.
            label_GALRIZOStatus1.Location = new Point(label_GALRIZOStatus.Location.X, CurrentLocationY + label_GALRIZOStatus.Size.Height);
            linkLabel_here.Location = new Point(label_GALRIZOStatus1.Location.X + label_GALRIZOStatus1.Size.Width, label_GALRIZOStatus1.Location.Y);
          }
          else
          {
            label_GALRIZOStatus.Text = string.Format(Properties.Resources.Channel_Build_Higher_Text, Environment.NewLine, updateChannelsDropdown.Text);
          }
          break;
        // On failure the status label takes the bar's row the same way and shows the generic
        // validation error.
        case UPDATER_CHECK_STATUS.UPDATER_CHECK_COMPLETED_ERROR:
          int CurrentYLocation = progressBar1.Location.Y;
          progressBar1.Hide();
          progressBar1.Dispose();
          label_GALRIZOStatus.Location = new Point(label_GALRIZOStatus.Location.X, CurrentYLocation);
          label_GALRIZOStatus.Text = Properties.Resources.Channel_Build_Validate_Error_Text;
          break;
      }
      return 0;
    }

    // Overridden to listen for the result (sent via the copy data msg) from the boostrap process
    // for auto update checks
    protected override void WndProc(ref Message m)
    {
      // Only copy-data messages are inspected; every message, including those, still reaches
      // base.WndProc.
      _UpdaterCheckInfo updaterCheckInfo;
      if (m.Msg == AutoUpdate.WM_COPYDATA)
      {
        try
        {
          updaterCheckInfo = new _UpdaterCheckInfo();
          var cds = (AutoUpdate.CopyDataStruct)Marshal.PtrToStructure(m.LParam, typeof(AutoUpdate.CopyDataStruct));
          // A size mismatch means the payload is not an updater result, so it is ignored.
          if (cds.cbData == Marshal.SizeOf(updaterCheckInfo))
          {
            updaterCheckInfo = (_UpdaterCheckInfo)Marshal.PtrToStructure(cds.lpData, typeof(_UpdaterCheckInfo));
            // Post a work item to the thread pool for this function UpdateValidationStatus, since we need
            // to do a p/invoke callback. This would be a deadlock
            // if done on the main thread (i.e. from here), as we are waiting on the p/invoke call.
            ThreadPool.QueueUserWorkItem((Object e) =>
            {
              // Invoke blocks this pool thread until UpdateValidationStatus has run on the UI
              // thread, so the labels are updated before the native side is told.
              int validationStatus = (int)this.Invoke((Func<int>)(() => UpdateValidationStatus((UPDATER_CHECK_STATUS)updaterCheckInfo.updaterCheckStatus, (uint)updaterCheckInfo.dwResult)));
              NativeUpdaterHelper.SetUpdaterCheckStatus((uint)validationStatus);
              // Signals the event handle taken from the message so the native side can continue.
              NativeUpdaterHelper.SetEvent(updaterCheckInfo.hEvent);
            });
          }
        }
        catch (Exception)
        {
        }
      }
      base.WndProc(ref m);
    }
    private void ResizeAutoUpdateDropDown()
    {
      var channelsDropDownItems = new AutoUpdateChannel[updateChannelsDropdown.Items.Count];
      updateChannelsDropdown.Items.CopyTo(channelsDropDownItems, 0);
      // Width is the widest channel name plus 40 pixels for the arrow and padding; Max throws on
      // an empty sequence, so at least one channel must be bound.
      updateChannelsDropdown.Width = (channelsDropDownItems.Select(obj => TextRenderer.MeasureText(obj.Name, updateChannelsDropdown.Font).Width).Max()) + 40;
    }
    private void radioButtonYes_CheckedChanged(object sender, EventArgs e)
    {

    }

    private void radioButtonNo_CheckedChanged(object sender, EventArgs e)
    {

    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
      this.Close();
    }
    public void SetCtxSettingsStub(Settings.IGalretiaSettingsStub ctxSettingsStub)
    {
      _ctxSettingsStub = ctxSettingsStub;
    }
    /// <summary>
    /// "UseAdmin" and "Enable" are written as strings "True" or "False" under the per-user policy
    /// key; DeleteValue throws when the value is absent, hence the empty catches.
    /// </summary>
    private void btnSave_Click(object sender, EventArgs e)
    {
      string bValue = "False";
      bool bLdFeatManager = GALRIZOPlatformHelper.IsEnabledLdFeatureConfigManager();

      if (this.radioButtonYes.Checked)
      {
        bValue = "True";
      }
      // Admin settings chosen: UseAdmin records whether the user was allowed to change policy, and
      // any user Enable value is removed so the administrator's setting applies.
      if (this.rB_AdminSettings.Checked)
      {
        RegistryKey key = Registry.CurrentUser.CreateSubKey(USER_POLICY_REG);
        if (key != null)
        {
          if (m_bCanUserChangePolicy)
          {
            key.SetValue("UseAdmin", "True", RegistryValueKind.String);
          }
          else
          {
            key.SetValue("UseAdmin", "False", RegistryValueKind.String);
          }
          try
          {
            if (bLdFeatManager)
            {
              _ctxSettingsStub.RemoveBoolean(4u, 1u, "ICA Client\\autoUpdate", "enable");
            }

            key.DeleteValue("Enable");
          }
          catch
          {
          }
          key.Close();
        }
      }
      else
      {
        // User choice: UseAdmin is removed, and Enable is written only when Load found that the
        // user may change the policy.
        RegistryKey key = Registry.CurrentUser.OpenSubKey(USER_POLICY_REG, true);
        if (key != null)
        {
          try
          {
            key.DeleteValue("UseAdmin");
          }
          catch
          {
          }
          key.Close();
        }
        if (m_bCanUserChangePolicy)
        {
          if (bLdFeatManager)
          {
            _ctxSettingsStub.SetBoolean(4u, 1u, "ICA Client\\autoUpdate", "enable", Convert.ToBoolean(bValue));
          }
          RegistryKey key2 = Registry.CurrentUser.CreateSubKey(USER_POLICY_REG);
          if (key2 != null)
          {
            key2.SetValue("Enable", bValue, RegistryValueKind.String);
            key2.Close();
          }
        }
      }
      // Channel changes are only saved, and a check only started, when channels are shown in the
      // dialog.
      var autoUpdateChannelConfigStatus = GALRIZOPlatformHelper.GetAutoUpdateChannelsConfig();
      if (autoUpdateChannelConfigStatus != 0)
      {
        ValidateAndCheckForUpdates();
      }
      this.Close();
    }

    /// <summary>
    /// Saves the chosen channel and starts an update check only when it differs from the stored
    /// one; reselecting the stored channel does nothing.
    /// </summary>
    private void ValidateAndCheckForUpdates()
    {
      // Validate for config change
      int selectedUpdateChannelConfig = (int)updateChannelsDropdown.SelectedValue;
      int currentUpdateChannelConfig = AutoUpdateConfigHelper.AutoUpdateConfig().GetConfiguredAutoUpdateChannel();
      if (currentUpdateChannelConfig != selectedUpdateChannelConfig)
      {
        AutoUpdateConfigHelper.AutoUpdateConfig().SaveAutoUpdateChannel(selectedUpdateChannelConfig);
        NativeUpdaterHelper.WriteUILog("Starting an update check from PrefPanel");
        m_AutoUpdateHelper.CheckForUpdatesUtil();
      }
    }

    public const string USER_POLICY_REG = @"Software\Obrotro\ICA Client\AutoUpdate\User Policy";
    bool m_bCanUserChangePolicy;
    bool m_bIsStoreAdded;
    bool m_bDialogExtendedToSupportChanneling;


    /// <summary>
    /// Sets exactly one of the Yes/No buttons; the admin option is not set here.
    /// </summary>
    private void RadiogroupSetAutoUpdate(bool bValueEnabled)
    {
      if (bValueEnabled)
      {
        this.radioButtonNo.Checked = false;
        this.radioButtonYes.Checked = true;
      }
      else //disabled
      {
        this.radioButtonYes.Checked = false;
        this.radioButtonNo.Checked = true;
      }
    }

    public void SetNativeUpdaterHelperStub(INativeUpdaterHelperStub nativeUpdaterHelperStub)
    {
      _nativeUpdaterHelperStub = nativeUpdaterHelperStub;
    }
    public void SetAutoUpdateHelper(IAutoUpdateHelper autoUpdateHelper)
    {
      m_AutoUpdateHelper = autoUpdateHelper;
    }
    /// <summary>
    /// Decides, from the policy owner, which radio buttons and Save are enabled, then which one is
    /// checked, and builds an accessible description from the result.
    /// </summary>
    private void Form1_Load(object sender, EventArgs e)
    {
      AUTOUPDATE_STATE enumState = NativeUpdaterHelper.GetAutoUpdateState(IntPtr.Zero);
      AUTOUPADTE_POLICY_OWNER enumPolicyOwner = _nativeUpdaterHelperStub.GetAutoUpdatePolicyOwner();

      StringBuilder storeUrl = new StringBuilder("", 256);
      StringBuilder storeAccountID = new StringBuilder("", 256);

      // A return of 0 means a primary storefront exists; only then is the admin-settings option
      // allowed.
      if (NativeUpdaterHelper.GetPrimaryStorefrontInfo(storeUrl, 256, storeAccountID, 256) == 0)
      {
        m_bIsStoreAdded = true;
      }
      // Without a store, a registry owner cannot apply, so the dialog falls back to user control
      // and removes any stored UseAdmin value.
      if ((!m_bIsStoreAdded) && (enumPolicyOwner == (AUTOUPADTE_POLICY_OWNER.AUTOUPADTE_POLICY_OWNER_REGISTRY)))
      {
        enumPolicyOwner = AUTOUPADTE_POLICY_OWNER.AUTOUPADTE_POLICY_OWNER_USER_CONTROL;

        RegistryKey key1 = Registry.CurrentUser.OpenSubKey(AutoUpdate.USER_POLICY_REG, true);

        if (key1 != null)
        {
          try
          {
            key1.DeleteValue("UseAdmin");
          }
          catch
          {
          }
          key1.Close();
        }


      }

      // Policies from group policy or a file lock the choices and show the warning; Save stays
      // enabled when the channel dropdown is present, since a channel can still be changed.
      if ((enumPolicyOwner == AUTOUPADTE_POLICY_OWNER.AUTOUPADTE_POLICY_OWNER_GPO) || (enumPolicyOwner == AUTOUPADTE_POLICY_OWNER.AUTOUPADTE_POLICY_OWNER_FILE))
      {
        warningLabel.Visible = true;
        pictureBox1.Visible = true;
        radioButtonYes.Enabled = false;
        radioButtonNo.Enabled = false;
        rB_AdminSettings.Enabled = false;
        if (m_bDialogExtendedToSupportChanneling == false)
        {
          // Extended dialog to support channeling will be enable/disable Save button independently
          btnSave.Enabled = false;
        }
      }
      else if (enumPolicyOwner == AUTOUPADTE_POLICY_OWNER.AUTOUPADTE_POLICY_OWNER_AIP)
      {
        // With the feature manager off this branch changes nothing, so the designer defaults stay
        // and the user cannot change policy.
        if (GALRIZOPlatformHelper.IsEnabledLdFeatureConfigManager())
        {
          var (ag_wu_policy, enabled) = _ctxSettingsStub.GetPermission(1u, "ICA Client");
          // Any nonzero admin setting counts as allowing the user to change it, whatever enabled
          // returned.
          if (ag_wu_policy != 0) // Some xml admin setting exists for autoupdate
          {
            enabled = true;
          }
          warningLabel.Visible = !enabled;
          pictureBox1.Visible = !enabled;
          radioButtonYes.Enabled = enabled;
          radioButtonNo.Enabled = enabled;
          if (m_bIsStoreAdded)
          {
            rB_AdminSettings.Enabled = enabled;
          }
          else
          {
            rB_AdminSettings.Enabled = false;
          }
          btnSave.Enabled = enabled;
          m_bCanUserChangePolicy = enabled;
        }
      }
      else
      {
        // No warning row here: the 31-pixel picture height is removed, e.g. panel 172 to 141 with
        // a 151 minimum, and the form shrinks by 23 after the 8-pixel padding.
        warningLabel.Visible = false;
        pictureBox1.Visible = false;
        panel1.MinimumSize = new Size(panel1.Width, panel1.Height - pictureBox1.Height + 10); //10 padding 
        panel1.Height = panel1.Height - pictureBox1.Height;
        this.MinimumSize = new Size(this.Width, this.Height - pictureBox1.Height);
        this.Height = this.Height - pictureBox1.Height + 8; //8 padding 

        radioButtonYes.Enabled = true;
        radioButtonNo.Enabled = true;
        if (m_bIsStoreAdded)
        {
          rB_AdminSettings.Enabled = true;
        }
        else
        {
          rB_AdminSettings.Enabled = false;
        }
        m_bCanUserChangePolicy = true;
      }

      // The owner decides the checked button first; only for other owners does the native state
      // pick Yes or No.
      if (enumPolicyOwner == AUTOUPADTE_POLICY_OWNER.AUTOUPADTE_POLICY_OWNER_REGISTRY)
      {
        radioButtonNo.Checked = false;
        radioButtonYes.Checked = false;
        rB_AdminSettings.Checked = true;
      }
      else if (enumPolicyOwner == AUTOUPADTE_POLICY_OWNER.AUTOUPADTE_POLICY_OWNER_USER_CONTROL)
      {
        radioButtonNo.Checked = false;
        radioButtonYes.Checked = true;
        rB_AdminSettings.Checked = false;
      }
      else if ((enumState == AUTOUPDATE_STATE.IEU_ENABLED) || (enumState == AUTOUPDATE_STATE.ALREADY_UP_TO_DATE))
      {
        radioButtonNo.Checked = false;
        radioButtonYes.Checked = true;
        rB_AdminSettings.Checked = false;
      }
      else //disabled
      {
        radioButtonNo.Checked = true;
        radioButtonYes.Checked = false;
        rB_AdminSettings.Checked = false;
      }

      // Combining together all controls
      this.AccessibleDescription = this.Text + UpdateSettingsLabel.Text + UpdatePrefLabel.Text;
      // The descriptions are joined without separators: title, both labels, the checked option's
      // text and, when shown, the warning.
      if (radioButtonYes.Checked)
        AccessibleDescription += radioButtonYes.Text;
      else if (radioButtonNo.Checked)
        AccessibleDescription += radioButtonNo.Text;
      else if (rB_AdminSettings.Checked)
        AccessibleDescription += rB_AdminSettings.Text;
      if (warningLabel.Visible)
        AccessibleDescription += warningLabel.Text;

    }

    private void linkLabel_Policy_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      
    }

    /// <summary>
    /// Channel id 1 is treated as the default channel: it gets a different confirmation text and no
    /// caution banner. Cancelling restores the previous Id.
    /// </summary>
    private void updateChannelsDropdown_SelectedIndexChanged(object sender, EventArgs e)
    {
      int defaultUpdateChannel = 1;
      int selectedUpdateChannel = (int)updateChannelsDropdown.SelectedValue;
      if (m_bDialogExtendedToSupportChanneling == true)
      {
        if(selectedUpdateChannel == defaultUpdateChannel)
        {
          DialogResult opResult = MessageBox.Show(string.Format(Properties.Resources.ChannelChangeWarning2,
            updateChannelsDropdown.Text, Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine),
            BrandingHelper.BrandingHelper.BrandName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
          if (opResult == DialogResult.Cancel)
          {
            updateChannelsDropdown.SelectedValue = m_OldSelectedValue;
            return;
          }
        }
        else
        {
          DialogResult opResult = MessageBox.Show(string.Format(Properties.Resources.ChannelChangeWarning,
            updateChannelsDropdown.Text, Environment.NewLine, Environment.NewLine), BrandingHelper.BrandingHelper.BrandName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
          if (opResult == DialogResult.Cancel)
          {
            updateChannelsDropdown.SelectedValue = m_OldSelectedValue;
            return;
          }
        }
      }
      // Add banner "Caution - The content of this channel has received limited validation." only for non prod channels.
      if (selectedUpdateChannel != defaultUpdateChannel)
      {
        channelCautionLabel.Visible = true;
      }
      else
      {
        channelCautionLabel.Visible = false;
      }
      // Channel ids are 1-based indexes into the channel table.
      channelDescriptionLabel.Text = AutoUpdateChannelingConfig.channels[selectedUpdateChannel - 1].Description;
      // Remembered only after a confirmed change, so the next cancel returns here.
      m_OldSelectedValue = (int)updateChannelsDropdown.SelectedValue;
    }

    private void learnMoreLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // Starts the help URL through the shell, which opens it in the default handler.
      System.Diagnostics.Process.Start(Properties.Resources.AutoUpdateHelpURL);
    }

    private void linkLabel_here_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // After a previous admin install the ordinary check runs; otherwise the updater binaries are
      // copied to a temporary folder, whose path (up to 260 characters) is passed to the admin
      // check.
      if (_nativeUpdaterHelperStub.IsPreviousAdminInstall())
      {
        m_AutoUpdateHelper.CheckForUpdates();
      }
      else
      {
        StringBuilder tempPath = new StringBuilder("", 260);
        _nativeUpdaterHelperStub.CopyAUBinariesToTempLoc(tempPath);
        m_AutoUpdateHelper.AdminCheckForUpdates(tempPath.ToString());
      }
    }
  }
}
