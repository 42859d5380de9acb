/*
 * Shows a dialog for choosing how the keyboard layout is synced and whether the remote language
 * bar is shown, and saves the choice. On load, keyboard settings come first from policy registry
 * keys, with machine scope before user scope. If no policy applies, they come from the WFClient
 * section of APPSRV.INI in the user's roaming application data; a policy value locks the controls
 * and shows a note. The language bar tab is removed when a machine policy turns the feature off;
 * otherwise its state comes from policy or from a per-user registry value. Save writes the
 * keyboard choice to the INI file and the language bar flag to the user registry, then sends
 * WM_COPYDATA to matching windows of every running session process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows.Forms;
using BrandingHelperUI;
using Microsoft.Win32;
using PrefPanel.Properties;


namespace PrefPanel
{
    /// <summary>
    /// Form whose Load handler fills the controls and whose Save button writes them back; the class
    /// keeps a little state between the two, namely the INI path, the feature toggle and the
    /// process id used during window enumeration.
    /// </summary>
    public class LocalKeyboardLayoutForm : Form
    {
        #region "API function definition"
        /// <summary>
        /// Reads an integer from the INI file and returns lpDefault when the key is missing; used
        /// here only for the LocalIME flag.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern uint GetPrivateProfileInt(String lpAppName,
                                                        String lpKeyName,
                                                        int lpDefault,
                                                        String lpFileName);

        /// <summary>
        /// Copies a string value, or lpDefault when the key is missing, into the builder, truncated
        /// to nSize characters; returns the number of characters copied, not counting the
        /// terminator.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern uint GetPrivateProfileString(String lpAppName,
                                                           String lpKeyName,
                                                           String lpDefault,
                                                           System.Text.StringBuilder lpReturnedString,
                                                           uint nSize,
                                                           String lpFileName);

        /// <summary>
        /// Writes or replaces a key in an INI section, creating the file or section if needed.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern uint WritePrivateProfileString(String lpAppName,
                                                             String lpKeyName,
                                                             String lpString,
                                                             String lpFileName);
        /// <summary>
        /// Calls the callback once for each top-level window, stopping early only if the callback
        /// returns false.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static private extern bool EnumWindows(EnumWindowsProc callback, IntPtr extraData);


        /// <summary>
        /// Returns the id of the thread that created the window and writes the owning process id to
        /// the out parameter.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetWindowThreadProcessId(HandleRef handle, out int processId);

        /// <summary>
        /// Copies the window's class name into the builder; returns 0 on failure.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern long GetClassName(IntPtr hwnd, System.Text.StringBuilder lpClassName, long nMaxCount);

        /// <summary>
        /// Sends a message and waits up to the timeout; returns 0 when the send fails or times out.
        /// </summary>
        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        private static extern int SendMessageTimeout(IntPtr windowHandle, uint Msg, IntPtr wParam, IntPtr lParam, SendMessageTimeoutFlags flags, uint timeout, out int result);

        #endregion


        /// <summary>
        /// Win32 message id that carries a COPYDATASTRUCT in lParam.
        /// </summary>
        private const uint WM_COPYDATA = 0x004A;
        /// <summary>
        /// Tag placed in COPYDATASTRUCT.dwData so the receiving window knows the language bar
        /// setting changed.
        /// </summary>
        private const uint TWI_LANGUAGEBAR_SETTING_CHANGED = 100;
        /// <summary>
        /// Per-window wait in milliseconds for SendMessageTimeout.
        /// </summary>
        private const uint TIME_OUT_VALUE = 1000;
        /// <summary>
        /// Only windows with exactly this class name receive the notification.
        /// </summary>
        private const string TWI_LINK_CLASS_NAME = "TWI Link";

        /// <summary>
        /// Policy key read in both scopes for LocalIME, KeyboardSyncMode and DisableLanguageBar;
        /// ToggleOffLanguageBarFeature is read from machine scope only.
        /// </summary>
        private const string GP_KBD_SUBKEY = @"Software\Policies\Obrotro\Ica Client\Engine\Lockdown Profiles\All Regions\Lockdown\Virtual Channels\Keyboard";
        /// <summary>
        /// Values under this key override those under the key above, whatever their content.
        /// </summary>
        private const string GP_DISABLE_KBD_SUBKEY = @"Software\Policies\Obrotro\Ica Client\Engine\Lockdown Profiles\All Regions\Lockdown\GPO Disable\Keyboard";
        /// <summary>
        /// Per-user key that Save writes DisableLanguageBar to and that Load reads when no policy
        /// sets it.
        /// </summary>
        private const string LANGUAGEBAR_LOCAL_SUBKEY = @"Software\Obrotro\ICA Client\Engine\Configuration\Advanced\Modules\LocalIME";
        private const string LOCAL_IME_NAME = "LocalIME";
        private const string KEYBOARD_LAYOUT_NAME = "KeyboardLayout";

        private const string WFCLIENT_SECTION_NAME = "WFClient";
        /// <summary>
        /// Value name looked up in policy only; the INI file keeps the same setting under
        /// KEYBOARD_LAYOUT_NAME.
        /// </summary>
        private const string KEYBOARD_SYNC_MODE_NAME = "KeyboardSyncMode";
        /// <summary>
        /// Stored sync-mode strings; any other stored text is shown as a specific layout, with
        /// neither sync radio checked.
        /// </summary>
        private const string KEYBOARD_SYNC_MODE_VALUE_USER_PROFILE = "(User Profile)";
        private const string KEYBOARD_SYNC_MODE_VALUE_SERVER_DEFAULT = "(Server Default)";
        private const string KEYBOARD_SYNC_MODE_VALUE_SPECIFIC = "(Specific)";
        private const string SPECIFIC_KEYBOARD_LAYOUT_NAME = "SpecificKeyboardLayout";
        #region "private member"
        /// <summary>
        /// Full path of APPSRV.INI, fixed in the constructor.
        /// </summary>
        private string iniFilePath;
        /// <summary>
        /// Process id that DelegateMethod compares against, so it must be set before each
        /// EnumWindows call.
        /// </summary>
        private int currentWfica32ProcessId;
        /// <summary>
        /// 0 means show the language bar and 1 means hide it; Load briefly holds the sentinel 99
        /// here.
        /// </summary>
        private int disableLanguageBar;

        /// <summary>
        /// Set in Load from machine policy; when false the language bar tab is removed and
        /// saveLanguageBarSettings does nothing.
        /// </summary>
        private bool isRemoteLanguageBarFeatureToggleOn;
        #endregion

        #region "controls"
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel mainPanel;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TabControl tabKeyboardLanguageBar;
        private System.Windows.Forms.TabPage tabKeyboardLayout;
        private System.Windows.Forms.RadioButton keyboardRadioButtonLocalIME;
        private System.Windows.Forms.Label KeyboardTitleLabel;
        private System.Windows.Forms.RadioButton keyboardRadioButtonUserProfile;
        private System.Windows.Forms.TabPage tabLanguageBar;
        private System.Windows.Forms.RadioButton languageBarRadioButtonYes;
        private System.Windows.Forms.Label LanguageBarTitleLabel;
        private System.Windows.Forms.RadioButton languageBarRadioButtonNo;
        private System.Windows.Forms.Label LanguageBarSubTitleLabel;
        private System.Windows.Forms.Label KeyboardSubTitleLabel;
        private System.Windows.Forms.Label keyboardMessageLabel;
        private System.Windows.Forms.Label languageBarMessageLabel;
        private System.Windows.Forms.RadioButton keyboardRadioButtonServerDefault;
        private System.Windows.Forms.Label keyboardMessageLabelSpecificKeyboard;
        #endregion

        #region "interop structure definition"
        /// <summary>
        /// Same field order as the Win32 COPYDATASTRUCT; only dwData is used, and no payload
        /// follows.
        /// </summary>
        internal struct COPYDATASTRUCT
        {
            public UInt32 dwData;
            public int cbData;
            public IntPtr lpData;
        }
        #endregion

        #region "private delegate definition"
        /// <summary>
        /// Callback signature for EnumWindows; returning true continues enumeration.
        /// </summary>
        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);
        #endregion

        /// <summary>
        /// Only SMTO_ABORTIFHUNG is used, so a hung window makes the send return at once instead of
        /// waiting out the timeout.
        /// </summary>
        [Flags]
        enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8,
            SMTO_ERRORONEXIT = 0x20
        }

        /// <summary>
        /// Builds the INI path before InitializeComponent, so the path is ready when the Load
        /// handler runs later.
        /// </summary>
        public LocalKeyboardLayoutForm()
        {
            string appDataDirPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            
            // The path is only built here; nothing checks that the folder or file exists, and the
            // INI read calls return their defaults when it does not.
            iniFilePath = appDataDirPath + @"\ICAClient\APPSRV.INI";

            InitializeComponent();

            // In high contrast mode the fixed dark-grey text colours are replaced with system
            // colours, and the Ctrl+Tab handler is attached only in this mode.
            if (SystemInformation.HighContrast)
            {
                this.KeyboardTitleLabel.ForeColor = SystemColors.WindowText;
                this.keyboardRadioButtonLocalIME.ForeColor = System.Drawing.SystemColors.WindowText;
                this.keyboardRadioButtonUserProfile.ForeColor = System.Drawing.SystemColors.WindowText;

                this.mainPanel.BackColor = System.Drawing.SystemColors.Window;
                this.tabKeyboardLanguageBar.PreviewKeyDown += tabKeyboardLanguageBar_PreviewKeyDown;
            }
        }

        /// <summary>
        /// Ctrl+Tab moves to the next tab and wraps to the first; with two tabs, index 1 goes to 0,
        /// and with the language bar tab removed the index always becomes 0.
        /// </summary>
        void tabKeyboardLanguageBar_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.Control && (e.KeyCode == Keys.Tab))
            {
                if (this.tabKeyboardLanguageBar.SelectedIndex < this.tabKeyboardLanguageBar.TabPages.Count - 1)
                {
                    this.tabKeyboardLanguageBar.SelectedIndex = this.tabKeyboardLanguageBar.SelectedIndex + 1;
                }
                else
                {
                    this.tabKeyboardLanguageBar.SelectedIndex = 0;
                }
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Each half is saved only when its controls are enabled, which means policy did not lock
        /// them; Save is also reachable when only one half is locked.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (keyboardRadioButtonLocalIME.Enabled)
            {
                this.saveKeyboardLayoutSettings(sender, e);
            }
            // These radios stay enabled even when the language bar tab was removed, so the feature
            // toggle check inside saveLanguageBarSettings is what skips that case.
            if (languageBarRadioButtonYes.Enabled)
            {
                this.saveLanguageBarSettings(sender, e);
            }
            Close();
        }

        /// <summary>
        /// Writes LocalIME as "1" or "0", then KeyboardLayout; when local IME is chosen, the layout
        /// is reset to User Profile.
        /// </summary>
        private void saveKeyboardLayoutSettings(object sender, EventArgs e)
        {
            //sync local keyboard layout setting
            WritePrivateProfileString(WFCLIENT_SECTION_NAME, LOCAL_IME_NAME, keyboardRadioButtonLocalIME.Checked ? "1" : "0", iniFilePath);
            // If neither sync radio is checked (a specific layout was loaded and left alone),
            // KeyboardLayout is not written and the INI keeps its specific value.
            if (!keyboardRadioButtonLocalIME.Checked)
            {
                if (keyboardRadioButtonUserProfile.Checked)
                {
                    WritePrivateProfileString(WFCLIENT_SECTION_NAME, KEYBOARD_LAYOUT_NAME, KEYBOARD_SYNC_MODE_VALUE_USER_PROFILE, iniFilePath);
                }
                else if (keyboardRadioButtonServerDefault.Checked)
                {
                    WritePrivateProfileString(WFCLIENT_SECTION_NAME, KEYBOARD_LAYOUT_NAME, KEYBOARD_SYNC_MODE_VALUE_SERVER_DEFAULT, iniFilePath);
                }
            }
            else
            {
                // use the same default setting as policy
                WritePrivateProfileString(WFCLIENT_SECTION_NAME, KEYBOARD_LAYOUT_NAME, KEYBOARD_SYNC_MODE_VALUE_USER_PROFILE, iniFilePath);
            }
        }
        private void saveLanguageBarSettings(object sender, EventArgs e)
        {
            // Checkbox Yes maps to 0 (show) and No maps to 1 (hide), stored as a DWORD.
            if (isRemoteLanguageBarFeatureToggleOn) {
                //sync language bar setting

                disableLanguageBar = languageBarRadioButtonYes.Checked ? 0 : 1;
                // A failed registry write is ignored, and running sessions are still notified.
                try
                {
                    Registry.SetValue(@"HKEY_CURRENT_USER\" + LANGUAGEBAR_LOCAL_SUBKEY, "DisableLanguageBar", disableLanguageBar, RegistryValueKind.DWord);
                }
                catch
                {
                    //Do nothing
                }

                //notify all the alive session to check the registry for new value
                Process[] processes = Process.GetProcessesByName("wfica32");
                // For each running session process, the id is stored in the field and then all
                // top-level windows are enumerated; DelegateMethod filters them by that id.
                foreach (Process process in processes)
                {
                    currentWfica32ProcessId = process.Id;
                    LocalKeyboardLayoutForm.EnumWindows(DelegateMethod, IntPtr.Zero);
                }
            }
        }

        /// <summary>
        /// Scope 0 reads HKEY_LOCAL_MACHINE and any other scope reads HKEY_CURRENT_USER. Returns
        /// the value as text (a DWORD 1 becomes "1") or null when the key or value is missing or an
        /// exception is logged.
        /// </summary>
        private string getRegistryValue(int scope, string regSubkey, string name)
        {
            object value = null;
            Microsoft.Win32.RegistryKey regKey = null;
            try
            {
                if (scope == 0)
                {
                    regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regSubkey);
                }
                else
                {
                    regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regSubkey);
                }

            }
            catch (Exception e)
            {
                Tracer.WriteLine("Exception occured while opening registry key: "+ e.ToString());
            }
            if (regKey != null)
            {
                try
                {
                    value = regKey.GetValue(name);
                }
                catch (Exception e)
                {

                    Tracer.WriteLine("Exception occured while getting value for "+ name +" : " + e.ToString());
                }
                // The key is closed once its value has been read, even when reading the value
                // failed.
                regKey.Close();
                regKey = null;
            }
            if (value != null)
            {
                return value.ToString();
            }
            return null;
        }

        /// <summary>
        /// A machine-scope value wins, and the user scope is read only when the machine scope gives
        /// null.
        /// </summary>
        private string getRegistryValueFromBothScopes(string regSubkey, string name)
        {
            string result = getRegistryValue(0, regSubkey, name);
            if (result == null)
            {
                result = getRegistryValue(1, regSubkey, name);
            }
            return result;
        }

        //This is the current handler of Form.Load event. 
        private void Form1_Load(object sender, EventArgs e)
        {
            // Keyboard settings load first, and the language bar part may return early after them,
            // so they are always filled in.
            string disableLanguageBarValueFromPolicy = null;
            if (!LoadKeyboardSettingFromGPO(sender, e))
            {
                LoadKeyboardSettingFromLegacyConfig(sender, e);
            }

            // The sentinel lets an unset value be told apart from an explicit 0 until the end,
            // where it becomes 0.
            Int32 defaultDisableLanguageBar = 99;  //distingush the value is 0 or non-exist value and it will be set to 0 for safety as GPO

            int isRemoteLanguageBarFeatureOffValue = 0;
            
            string tempisRemoteLanguageBarFeatureOffValue = getRegistryValue(0, GP_KBD_SUBKEY, "ToggleOffLanguageBarFeature");
            if (tempisRemoteLanguageBarFeatureOffValue != null)
            {
                // Any non-zero value turns the feature off; a missing value leaves it on.
                isRemoteLanguageBarFeatureOffValue = int.Parse(tempisRemoteLanguageBarFeatureOffValue);
            }
            isRemoteLanguageBarFeatureToggleOn = (isRemoteLanguageBarFeatureOffValue == 0 ? true : false);
            if (!isRemoteLanguageBarFeatureToggleOn) {
                // Removing the tab also hides it from tabSelectionChanged and Ctrl+Tab; the early
                // return skips every language bar read below.
                tabKeyboardLanguageBar.Controls.Remove(tabLanguageBar);
                return;
            }
            this.disableLanguageBar = defaultDisableLanguageBar;

            // Lookup order is the GPO Disable key, then the policy key, each trying machine scope
            // before user scope, then the user's own key.
            disableLanguageBarValueFromPolicy = getRegistryValueFromBothScopes(GP_DISABLE_KBD_SUBKEY, "DisableLanguageBar");
            if (disableLanguageBarValueFromPolicy == null)
            {
                disableLanguageBarValueFromPolicy = getRegistryValueFromBothScopes(GP_KBD_SUBKEY, "DisableLanguageBar");
            }
            // Only a policy value locks the radios; a value from the user's own key leaves them
            // editable.
            if (disableLanguageBarValueFromPolicy == null)
            {
                // this value will no be set in policy for backward compatibility
                disableLanguageBarValueFromPolicy = getRegistryValue(1, LANGUAGEBAR_LOCAL_SUBKEY, "DisableLanguageBar");
            }
            else
            {
                // disable language bar config tab
                this.languageBarRadioButtonNo.Enabled = false;
                this.languageBarRadioButtonYes.Enabled = false;
                //show note message
                this.languageBarMessageLabel.Visible = true;
            }
            // A value that was found overwrites the sentinel; nothing found in any of the three
            // places leaves 99.
            if(disableLanguageBarValueFromPolicy != null)
            {
                this.disableLanguageBar = int.Parse(disableLanguageBarValueFromPolicy);
            }
          
            
            // Example: nothing found anywhere gives 99, which becomes 0, so Yes is checked; a
            // stored literal 99 is also treated as 0.
            if (this.disableLanguageBar == defaultDisableLanguageBar)
            {
                //default to enabled
                this.disableLanguageBar = 0;
            }
            
            // 0 checks Yes; any other value, such as 1 or 2, checks No.
            if (this.disableLanguageBar == 0)
            {
                this.languageBarRadioButtonNo.Checked = false;
                this.languageBarRadioButtonYes.Checked = true;
            }
            else
            {
                this.languageBarRadioButtonNo.Checked = true;
                this.languageBarRadioButtonYes.Checked = false;
            }
        }

        /// <summary>
        /// Returns true when any keyboard setting comes from policy, and in that case locks every
        /// keyboard control and Save; Form1_Load then skips the INI file.
        /// </summary>
        private bool LoadKeyboardSettingFromGPO(object sender, EventArgs e)
        {
            string localImeValueFromPolicy = null;
            string keyboardSyncModeValueFromPolicy = null;
            bool isUseLocalIME = false;
            bool isAnyConfigFromPolicy = false;

            //first check if Local IME setting is from GPO
            localImeValueFromPolicy = getRegistryValueFromBothScopes(GP_DISABLE_KBD_SUBKEY, LOCAL_IME_NAME);
            // Any value under the GPO Disable key, even "0", forces local IME off and User Profile
            // sync mode.
            if(localImeValueFromPolicy != null)
            {
                //GPO Disable has hightest priority
                isUseLocalIME = false;
                isAnyConfigFromPolicy = true;

                keyboardSyncModeValueFromPolicy = KEYBOARD_SYNC_MODE_VALUE_USER_PROFILE;
            }
            else
            {
                localImeValueFromPolicy = getRegistryValueFromBothScopes(GP_KBD_SUBKEY, LOCAL_IME_NAME);
                // Only the exact string "1" enables local IME; any other value falls through to
                // the sync-mode policy.
                if ((localImeValueFromPolicy != null) && (localImeValueFromPolicy.Equals("1")))
                {
                    isUseLocalIME = true;
                    isAnyConfigFromPolicy = true;
                }
                if(!isUseLocalIME)
                {
                    keyboardSyncModeValueFromPolicy = getRegistryValueFromBothScopes(GP_KBD_SUBKEY, KEYBOARD_SYNC_MODE_NAME);
                    if(keyboardSyncModeValueFromPolicy != null)
                    {
                        isAnyConfigFromPolicy = true;
                    }
                }
            }
            // Once keyboardSyncModeValueFromPolicy is reached below it is non-null, because a
            // policy hit without local IME always set it.
            if (isAnyConfigFromPolicy)
            {
                this.keyboardRadioButtonUserProfile.Enabled = false;
                this.keyboardRadioButtonLocalIME.Enabled = false;
                this.keyboardRadioButtonServerDefault.Enabled = false;
                 
                // Save is disabled here, but tabSelectionChanged re-enables it if the language bar
                // tab is editable.
                this.btnSave.Enabled = false;
                this.keyboardMessageLabel.Visible = true;
                this.keyboardMessageLabelSpecificKeyboard.Visible = false;
                if (isUseLocalIME)
                {
                    this.keyboardRadioButtonUserProfile.Checked = false;
                    this.keyboardRadioButtonLocalIME.Checked = true;
                    this.keyboardRadioButtonServerDefault.Checked = false;
                }
                else
                {
                    //This makes sure that when username is not GPO enabled and LocalIME is enabled in Advanced settings, connecting to servers with KeyboardSyncMode GPO enabled works.
                    keyboardRadioButtonLocalIME.Checked = false;

                    if (keyboardSyncModeValueFromPolicy.Equals(KEYBOARD_SYNC_MODE_VALUE_USER_PROFILE))
                    {
                        this.keyboardRadioButtonUserProfile.Checked = true;
                        this.keyboardRadioButtonServerDefault.Checked = false;
                    }
                    else if (keyboardSyncModeValueFromPolicy.Equals(KEYBOARD_SYNC_MODE_VALUE_SERVER_DEFAULT))
                    {
                        this.keyboardRadioButtonUserProfile.Checked = false;
                        this.keyboardRadioButtonServerDefault.Checked = true;
                    }
                    else
                    {
                        //specific keyboard layout
                        this.keyboardRadioButtonUserProfile.Checked = false;
                        this.keyboardRadioButtonServerDefault.Checked = false;
                        // The note is shown after the Checked changes, because each CheckedChanged
                        // hides it.
                        this.keyboardMessageLabelSpecificKeyboard.Visible = true;
                    }
                }
            }
            return isAnyConfigFromPolicy;
        }

        /// <summary>
        /// Unlocks all keyboard controls and fills them from the INI file; any non-zero LocalIME
        /// value means local IME.
        /// </summary>
        private void LoadKeyboardSettingFromLegacyConfig(object sender, EventArgs e)
        {
            uint result = GetPrivateProfileInt(WFCLIENT_SECTION_NAME, LOCAL_IME_NAME, 0, iniFilePath);
            int localIme = 0;
 
            if (result != 0)
            {
                localIme = 1;
            }

            // Enable keyboard options
            this.keyboardRadioButtonUserProfile.Enabled = true;
            this.keyboardRadioButtonLocalIME.Enabled = true;
            this.keyboardRadioButtonServerDefault.Enabled = true;
            this.btnSave.Enabled = true;
            this.keyboardMessageLabel.Visible = false;
            this.keyboardMessageLabelSpecificKeyboard.Visible = false;
            if (localIme != 0)
            {
                this.keyboardRadioButtonUserProfile.Checked = false;
                this.keyboardRadioButtonLocalIME.Checked = true;
                this.keyboardRadioButtonServerDefault.Checked = false;
            }
            else
            {
                this.keyboardRadioButtonLocalIME.Checked = false;

                // 64-character buffer; longer values are truncated and then match neither stored
                // mode.
                StringBuilder keyboardSyncMode = new StringBuilder("", 64);
                // Passing User Profile as the default means a missing key reads as User Profile; a
                // present but empty value returns 0.
                uint readKeyboardSyncModeResult = GetPrivateProfileString(WFCLIENT_SECTION_NAME, KEYBOARD_LAYOUT_NAME, KEYBOARD_SYNC_MODE_VALUE_USER_PROFILE, keyboardSyncMode, 64, iniFilePath);
                //default to User Profile whether the value is set or not
                if (readKeyboardSyncModeResult != 0)
                {
                    if (keyboardSyncMode.ToString() == KEYBOARD_SYNC_MODE_VALUE_USER_PROFILE)
                    {
                        this.keyboardRadioButtonUserProfile.Checked = true;
                        this.keyboardRadioButtonServerDefault.Checked = false; 
                    }
                    else if (keyboardSyncMode.ToString() == KEYBOARD_SYNC_MODE_VALUE_SERVER_DEFAULT)
                    {
                        this.keyboardRadioButtonUserProfile.Checked = false;
                        this.keyboardRadioButtonServerDefault.Checked = true;
                    }
                    else
                    {
                        //specific keyboard layout
                        this.keyboardRadioButtonUserProfile.Checked = false;
                        // Same ordering as the policy path: the note is shown last so the
                        // CheckedChanged events above do not hide it.
                        this.keyboardRadioButtonServerDefault.Checked = false;
                        //show new message
                        this.keyboardMessageLabelSpecificKeyboard.Visible = true;
                    }
                }
                else
                {
                    this.keyboardRadioButtonUserProfile.Checked = true;
                    this.keyboardRadioButtonServerDefault.Checked = false;
                }
            }
        }

        /// <summary>
        /// EnumWindows callback; it always returns true so that every window is checked, since one
        /// process can own several windows.
        /// </summary>
        private bool DelegateMethod(IntPtr wnd, IntPtr param)
        {
            int processid = 0;
            LocalKeyboardLayoutForm.GetWindowThreadProcessId(new HandleRef(null, wnd), out processid);
            // Windows of other processes are skipped.
            if (this.currentWfica32ProcessId == processid)
            {
                const int nChars = 1024;
                StringBuilder strClassName = null;
                strClassName = new StringBuilder("", nChars);
                // A failed class name read simply skips the window.
                if (LocalKeyboardLayoutForm.GetClassName(wnd, strClassName, nChars) != 0)
                {
                    if (strClassName.ToString() == LocalKeyboardLayoutForm.TWI_LINK_CLASS_NAME)
                    {
                        LocalKeyboardLayoutForm.COPYDATASTRUCT c;
                        c = new LocalKeyboardLayoutForm.COPYDATASTRUCT();
                        // The tag alone carries the message; cbData is 0 and there is no data
                        // pointer.
                        c.dwData = LocalKeyboardLayoutForm.TWI_LANGUAGEBAR_SETTING_CHANGED;
                        c.cbData = 0;
                        c.lpData = IntPtr.Zero;

                        int result;
                        // The struct is copied to unmanaged memory and passed as lParam; a failure
                        // or timeout is only logged, and enumeration goes on.
                        if (0 == LocalKeyboardLayoutForm.SendMessageTimeout(wnd, LocalKeyboardLayoutForm.WM_COPYDATA, IntPtr.Zero, IntPtrAlloc(c), SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, LocalKeyboardLayoutForm.TIME_OUT_VALUE, out result))
                        {
                            Tracer.WriteLine("LocalKeyboardLayoutForm::DelegateMethod SendMessageTimeout failed");
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Allocates Marshal.SizeOf bytes with AllocHGlobal and copies the struct into them; the
        /// memory must be released with FreeHGlobal by whoever holds the pointer.
        /// </summary>
        private IntPtr IntPtrAlloc<T>(T param)
        {
            IntPtr retval = Marshal.AllocHGlobal(Marshal.SizeOf(param));
            Marshal.StructureToPtr(param, retval, false);
            return retval;
        }


        /// <summary>
        /// Save follows whether the shown tab's controls are editable: index 0 is the keyboard tab
        /// and any other index is the language bar tab.
        /// </summary>
        private void tabSelectionChanged(object sender, EventArgs e)
        {
            if (this.tabKeyboardLanguageBar.SelectedIndex == 0)
            {
                this.btnSave.Enabled = this.keyboardRadioButtonUserProfile.Enabled; ;
            }
            else
            {
                this.btnSave.Enabled = this.languageBarRadioButtonNo.Enabled;
            }

        }

        /// <summary>
        /// Shared by the three keyboard radios, so picking any of them hides the specific-layout
        /// note.
        /// </summary>
        private void keyboardRadioButton_CheckedChanged(object sender, EventArgs e)
        {

            if (this.keyboardMessageLabelSpecificKeyboard.Visible)
            {
                this.keyboardMessageLabelSpecificKeyboard.Visible = false;
            }
        }


        /// <summary>
        /// Disposes designer components when called from Dispose(), then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires every event handler; LocalIME and Yes start checked until
        /// Load overrides them, and branding is applied last.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainPanel = new System.Windows.Forms.Panel();
            this.tabKeyboardLanguageBar = new System.Windows.Forms.TabControl();
            this.tabKeyboardLayout = new System.Windows.Forms.TabPage();
            this.keyboardMessageLabelSpecificKeyboard = new System.Windows.Forms.Label();
            this.keyboardRadioButtonServerDefault = new System.Windows.Forms.RadioButton();
            this.keyboardMessageLabel = new System.Windows.Forms.Label();
            this.KeyboardSubTitleLabel = new System.Windows.Forms.Label();
            this.keyboardRadioButtonLocalIME = new System.Windows.Forms.RadioButton();
            this.KeyboardTitleLabel = new System.Windows.Forms.Label();
            this.keyboardRadioButtonUserProfile = new System.Windows.Forms.RadioButton();
            this.tabLanguageBar = new System.Windows.Forms.TabPage();
            this.languageBarMessageLabel = new System.Windows.Forms.Label();
            this.LanguageBarSubTitleLabel = new System.Windows.Forms.Label();
            this.languageBarRadioButtonYes = new System.Windows.Forms.RadioButton();
            this.LanguageBarTitleLabel = new System.Windows.Forms.Label();
            this.languageBarRadioButtonNo = new System.Windows.Forms.RadioButton();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.mainPanel.SuspendLayout();
            this.tabKeyboardLanguageBar.SuspendLayout();
            this.tabKeyboardLayout.SuspendLayout();
            this.tabLanguageBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.BackColor = System.Drawing.Color.Transparent;
            this.mainPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.mainPanel.Controls.Add(this.tabKeyboardLanguageBar);
            this.mainPanel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mainPanel.Location = new System.Drawing.Point(12, 3);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(549, 420);
            this.mainPanel.TabIndex = 3;
            // 
            // tabKeyboardLanguageBar
            // 
            this.tabKeyboardLanguageBar.Controls.Add(this.tabKeyboardLayout);
            this.tabKeyboardLanguageBar.Controls.Add(this.tabLanguageBar);
            this.tabKeyboardLanguageBar.Location = new System.Drawing.Point(14, 8);
            this.tabKeyboardLanguageBar.Name = "tabKeyboardLanguageBar";
            this.tabKeyboardLanguageBar.SelectedIndex = 0;
            this.tabKeyboardLanguageBar.Size = new System.Drawing.Size(521, 397);
            this.tabKeyboardLanguageBar.TabIndex = 3;
            this.tabKeyboardLanguageBar.SelectedIndexChanged += new System.EventHandler(tabSelectionChanged);
            // 
            // tabKeyboardLayout
            // 
            this.tabKeyboardLayout.BackColor = System.Drawing.Color.WhiteSmoke;
            this.tabKeyboardLayout.Controls.Add(this.keyboardMessageLabelSpecificKeyboard);
            this.tabKeyboardLayout.Controls.Add(this.keyboardRadioButtonServerDefault);
            this.tabKeyboardLayout.Controls.Add(this.keyboardMessageLabel);
            this.tabKeyboardLayout.Controls.Add(this.KeyboardSubTitleLabel);
            this.tabKeyboardLayout.Controls.Add(this.keyboardRadioButtonLocalIME);
            this.tabKeyboardLayout.Controls.Add(this.KeyboardTitleLabel);
            this.tabKeyboardLayout.Controls.Add(this.keyboardRadioButtonUserProfile);
            this.tabKeyboardLayout.Location = new System.Drawing.Point(4, 22);
            this.tabKeyboardLayout.Name = "tabKeyboardLayout";
            this.tabKeyboardLayout.Padding = new System.Windows.Forms.Padding(3);
            this.tabKeyboardLayout.Size = new System.Drawing.Size(513, 371);
            this.tabKeyboardLayout.TabIndex = 0;
            this.tabKeyboardLayout.Text = Resources.LocalKeyboardOption_LocalKeyboardTab_text;
            // 
            // keyboardMessageLabelSpecificKeyboard
            // 
            this.keyboardMessageLabelSpecificKeyboard.AutoSize = true;
            this.keyboardMessageLabelSpecificKeyboard.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.keyboardMessageLabelSpecificKeyboard.Location = new System.Drawing.Point(19, 305);
            this.keyboardMessageLabelSpecificKeyboard.Name = "keyboardMessageLabelSpecificKeyboard";
            this.keyboardMessageLabelSpecificKeyboard.Size = new System.Drawing.Size(396, 15);
            this.keyboardMessageLabelSpecificKeyboard.TabIndex = 9;
            this.keyboardMessageLabelSpecificKeyboard.Text = Resources.LocalKeyboardOption_KeyboardMessageLabelSpecificKeyboard_text;
            this.keyboardMessageLabelSpecificKeyboard.Visible = false;
            // 
            // keyboardRadioButtonServerDefault
            // 
            this.keyboardRadioButtonServerDefault.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.keyboardRadioButtonServerDefault.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.keyboardRadioButtonServerDefault.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.keyboardRadioButtonServerDefault.Location = new System.Drawing.Point(22, 237);
            this.keyboardRadioButtonServerDefault.Name = "keyboardRadioButtonServerDefault";
            this.keyboardRadioButtonServerDefault.Size = new System.Drawing.Size(485, 40);
            this.keyboardRadioButtonServerDefault.TabIndex = 8;
            this.keyboardRadioButtonServerDefault.Text = Resources.LocalKeyboardOption_keyboardRadioButtonServerDefault_text;
            this.keyboardRadioButtonServerDefault.UseVisualStyleBackColor = true;
            this.keyboardRadioButtonServerDefault.CheckedChanged += new System.EventHandler(keyboardRadioButton_CheckedChanged);
            // 
            // keyboardMessageLabel
            // 
            this.keyboardMessageLabel.AutoSize = true;
            this.keyboardMessageLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.keyboardMessageLabel.Location = new System.Drawing.Point(19, 345);
            this.keyboardMessageLabel.Name = "keyboardMessageLabel";
            this.keyboardMessageLabel.Size = new System.Drawing.Size(253, 15);
            this.keyboardMessageLabel.TabIndex = 7;
            this.keyboardMessageLabel.Text = Resources.LocalKeyboardOption_NoteMessageLabel_text;
            this.keyboardMessageLabel.Visible = false;
            // 
            // KeyboardSubTitleLabel
            // 
            this.KeyboardSubTitleLabel.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.KeyboardSubTitleLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.KeyboardSubTitleLabel.Location = new System.Drawing.Point(19, 80);
            this.KeyboardSubTitleLabel.Name = "KeyboardSubTitleLabel";
            this.KeyboardSubTitleLabel.Size = new System.Drawing.Size(446, 59);
            this.KeyboardSubTitleLabel.TabIndex = 6;
            this.KeyboardSubTitleLabel.Text = Resources.LocalKeyboardOption_KeyboardSubTitleLabel_text;
            this.KeyboardSubTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // keyboardRadioButtonLocalIME
            // 
            this.keyboardRadioButtonLocalIME.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.keyboardRadioButtonLocalIME.Checked = true;
            this.keyboardRadioButtonLocalIME.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.keyboardRadioButtonLocalIME.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.keyboardRadioButtonLocalIME.Location = new System.Drawing.Point(22, 191);
            this.keyboardRadioButtonLocalIME.Name = "keyboardRadioButtonLocalIME";
            this.keyboardRadioButtonLocalIME.Size = new System.Drawing.Size(441, 40);
            this.keyboardRadioButtonLocalIME.TabIndex = 4;
            this.keyboardRadioButtonLocalIME.TabStop = true;
            this.keyboardRadioButtonLocalIME.Text = Resources.LocalKeyboardOption_keyboardRadioButtonLocalIME_text;
            this.keyboardRadioButtonLocalIME.UseVisualStyleBackColor = true;
            this.keyboardRadioButtonLocalIME.CheckedChanged += new System.EventHandler(keyboardRadioButton_CheckedChanged);
            // 
            // KeyboardTitleLabel
            // 
            this.KeyboardTitleLabel.Font = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.KeyboardTitleLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.KeyboardTitleLabel.Location = new System.Drawing.Point(17, 16);
            this.KeyboardTitleLabel.Name = "KeyboardTitleLabel";
            this.KeyboardTitleLabel.Size = new System.Drawing.Size(446, 61);
            this.KeyboardTitleLabel.TabIndex = 3;
            this.KeyboardTitleLabel.Text = Resources.LocalKeyboardOption_KeyboardTitleLabel_text;
            this.KeyboardTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // keyboardRadioButtonUserProfile
            // 
            this.keyboardRadioButtonUserProfile.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.keyboardRadioButtonUserProfile.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.keyboardRadioButtonUserProfile.Location = new System.Drawing.Point(22, 145);
            this.keyboardRadioButtonUserProfile.Name = "keyboardRadioButtonUserProfile";
            this.keyboardRadioButtonUserProfile.Size = new System.Drawing.Size(485, 40);
            this.keyboardRadioButtonUserProfile.TabIndex = 5;
            this.keyboardRadioButtonUserProfile.Text = Resources.LocalKeyboardOption_keyboardRadioButtonUserProfile_text;
            this.keyboardRadioButtonUserProfile.UseVisualStyleBackColor = true;
            this.keyboardRadioButtonUserProfile.CheckedChanged += new System.EventHandler(keyboardRadioButton_CheckedChanged);
            // 
            // tabLanguageBar
            // 
            this.tabLanguageBar.BackColor = System.Drawing.Color.WhiteSmoke;
            this.tabLanguageBar.Controls.Add(this.languageBarMessageLabel);
            this.tabLanguageBar.Controls.Add(this.LanguageBarSubTitleLabel);
            this.tabLanguageBar.Controls.Add(this.languageBarRadioButtonYes);
            this.tabLanguageBar.Controls.Add(this.LanguageBarTitleLabel);
            this.tabLanguageBar.Controls.Add(this.languageBarRadioButtonNo);
            this.tabLanguageBar.Location = new System.Drawing.Point(4, 22);
            this.tabLanguageBar.Name = "tabLanguageBar";
            this.tabLanguageBar.Padding = new System.Windows.Forms.Padding(3);
            this.tabLanguageBar.Size = new System.Drawing.Size(513, 371);
            this.tabLanguageBar.TabIndex = 1;
            this.tabLanguageBar.Text = Resources.LocalKeyboardOption_LanguageBarTab_text;
            // 
            // languageBarMessageLabel
            // 
            this.languageBarMessageLabel.AutoSize = true;
            this.languageBarMessageLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.languageBarMessageLabel.Location = new System.Drawing.Point(19, 290);
            this.languageBarMessageLabel.Name = "languageBarMessageLabel";
            this.languageBarMessageLabel.Size = new System.Drawing.Size(253, 15);
            this.languageBarMessageLabel.TabIndex = 10;
            this.languageBarMessageLabel.Text = Resources.LocalKeyboardOption_NoteMessageLabel_text;
            this.languageBarMessageLabel.Visible = false;
            // 
            // LanguageBarSubTitleLabel
            // 
            this.LanguageBarSubTitleLabel.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LanguageBarSubTitleLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.LanguageBarSubTitleLabel.Location = new System.Drawing.Point(19, 93);
            this.LanguageBarSubTitleLabel.Name = "LanguageBarSubTitleLabel";
            this.LanguageBarSubTitleLabel.Size = new System.Drawing.Size(446, 59);
            this.LanguageBarSubTitleLabel.TabIndex = 9;
            this.LanguageBarSubTitleLabel.Text = Resources.LocalKeyboardOption_LanguageBarSubTitleLabel_text;
            this.LanguageBarSubTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // languageBarRadioButtonYes
            // 
            this.languageBarRadioButtonYes.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.languageBarRadioButtonYes.Checked = true;
            this.languageBarRadioButtonYes.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.languageBarRadioButtonYes.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.languageBarRadioButtonYes.Location = new System.Drawing.Point(22, 167);
            this.languageBarRadioButtonYes.Name = "languageBarRadioButtonYes";
            this.languageBarRadioButtonYes.Size = new System.Drawing.Size(312, 40);
            this.languageBarRadioButtonYes.TabIndex = 7;
            this.languageBarRadioButtonYes.TabStop = true;
            this.languageBarRadioButtonYes.Text = Resources.LocalKeyboardOption_languageBarRadioButtonYes_text;
            this.languageBarRadioButtonYes.UseVisualStyleBackColor = true;
            // 
            // LanguageBarTitleLabel
            // 
            this.LanguageBarTitleLabel.Font = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LanguageBarTitleLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.LanguageBarTitleLabel.Location = new System.Drawing.Point(17, 19);
            this.LanguageBarTitleLabel.Name = "LanguageBarTitleLabel";
            this.LanguageBarTitleLabel.Size = new System.Drawing.Size(446, 61);
            this.LanguageBarTitleLabel.TabIndex = 6;
            this.LanguageBarTitleLabel.Text = Resources.LocalKeyboardOption_LanguageBarTitleLabel_text;
            this.LanguageBarTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // languageBarRadioButtonNo
            // 
            this.languageBarRadioButtonNo.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.languageBarRadioButtonNo.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.languageBarRadioButtonNo.Location = new System.Drawing.Point(22, 213);
            this.languageBarRadioButtonNo.Name = "languageBarRadioButtonNo";
            this.languageBarRadioButtonNo.Size = new System.Drawing.Size(312, 40);
            this.languageBarRadioButtonNo.TabIndex = 8;
            this.languageBarRadioButtonNo.Text = Resources.LocalKeyboardOption_languageBarRadioButtonNo_text;
            this.languageBarRadioButtonNo.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(371, 434);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 6;
            this.btnSave.Text = Resources.LocalKeyboardOption_btnSave_text;
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.AutoSize = true;
            this.btnCancel.Location = new System.Drawing.Point(452, 434);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = Resources.LocalKeyboardOption_btnCancel_text;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // LocalKeyboardLayoutForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(578, 470);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.mainPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LocalKeyboardLayoutForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = Resources.LocalKeyboardLayout;
            this.Load += new System.EventHandler(this.Form1_Load);
            this.mainPanel.ResumeLayout(false);
            this.tabKeyboardLanguageBar.ResumeLayout(false);
            this.tabKeyboardLayout.ResumeLayout(false);
            this.tabKeyboardLayout.PerformLayout();
            this.tabLanguageBar.ResumeLayout(false);
            this.tabLanguageBar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
            BrandingHelperUI.BrandingHelperUI.ApplyBranding(this, true, true);
        }

    }
}
