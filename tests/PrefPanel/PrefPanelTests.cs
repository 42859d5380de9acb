/*
 * Drives the preferences panel and its auto-update, DPI, keyboard and language-bar dialogs
 * in-process with WinForms. The tests set inputs through the registry, INI files or Moq objects
 * and read back what the dialogs save. Designer controls are private, so they are reached by field
 * name through Get and Call, or by control name through Controls.Find. Modal dialogs are closed by
 * WinForms timers started before the blocking call. Registry keys and files a test creates are
 * removed again, mostly in finally blocks, because this collection shares the current user's hive
 * with the other updater tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using Moq;
using NativeReceiverUpdaterHelper;
using PrefPanel;
using RaldaRia;
using Tests.UpdaterService;
using UpdaterServiceUtility.Models;
using Xunit;

namespace Tests.PrefPanel
{
    /// <summary>
    /// Same collection as the other updater tests, so they run serially against the shared
    /// registry.
    /// </summary>
    [Collection("Updaters")]
    public class PrefPanelTests
    {
        /// <summary>
        /// The two Policies paths are written under LocalMachine in these tests as machine policy;
        /// the other three are per-user settings under CurrentUser.
        /// </summary>
        private const string UserPolicy = @"Software\Obrotro\ICA Client\AutoUpdate\User Policy";
        private const string DpiKey = @"Software\Obrotro\ICA Client\DPI";
        private const string DpiPolicy = @"Software\Policies\Obrotro\ICA Client\DPI";
        private const string KeyboardPolicy = @"Software\Policies\Obrotro\Ica Client\Engine\Lockdown Profiles\All Regions\Lockdown\Virtual Channels\Keyboard";
        private const string LanguageBarKey = @"Software\Obrotro\ICA Client\Engine\Configuration\Advanced\Modules\LocalIME";

        /// <summary>
        /// Reads a private instance field, such as a designer control, by name. A wrong name makes
        /// GetField return null and the call throw NullReferenceException, and a wrong T throws
        /// InvalidCastException.
        /// </summary>
        internal static T Get<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        /// <summary>
        /// Invokes a private instance event handler with a null sender and null event args, so it
        /// suits only two-parameter handlers that use neither.
        /// </summary>
        internal static void Call(object form, string method)
        {
            form.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, null });
        }

        /// <summary>
        /// Pumps messages until the condition holds (at most 20 s).
        /// </summary>
        internal static void Until(Func<bool> condition)
        {
            // Stops as soon as the condition holds or 20 s have passed, and does not fail on
            // timeout, so callers assert the condition themselves. DoEvents runs queued window
            // messages so work posted to the UI thread can finish, and the 20 ms sleep keeps the
            // loop from spinning.
            for (DateTime end = DateTime.Now.AddSeconds(20); !condition() && DateTime.Now < end;)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>
        /// J005-01, J005-03: the panel opens with its presenter, lists the client's settings link, and the link's menu
        /// holds the auto-update, DPI and keyboard items; the first opens the auto-update dialog over the panel.
        /// </summary>
        [Fact]
        public void PanelListsTheClientLinkWhoseMenuOpensTheDialogs()
        {
            using (MainView view = new MainView())
            {
                MainPresenter presenter = new MainPresenter(view);
                view.Show();
                // The panel shows the presenter assembly's own version string.
                Assert.Equal(typeof(MainPresenter).Assembly.GetName().Version.ToString(), view.versionString);
                Assert.Single(view.Controls.Find(MainPresenter.ClientPluginStore, true));
                // Any name other than the client link's gives an empty menu.
                Assert.Empty(presenter.PluginMenu("other", view).MenuItems);

                Form opened = null;
                // PerformClick below must not return while the dialog it opens is up. This timer
                // ticks every 200 ms inside that dialog's message loop, records the AutoUpdate
                // form in opened and closes it; if no such form appears, opened stays null and the
                // last assertion fails.
                Timer timer = new Timer { Interval = 200 };
                timer.Tick += (sender, e) =>
                {
                    opened = Application.OpenForms.OfType<AutoUpdate>().FirstOrDefault();
                    opened?.Close();
                };
                timer.Start();
                MenuItem[] items = presenter.PluginMenu(MainPresenter.ClientPluginStore, view).MenuItems.Cast<MenuItem>().ToArray();
                items[0].PerformClick();
                // Disposed straight after the click so it cannot close a later form.
                timer.Dispose();
                Assert.Equal(3, items.Length);
                Assert.NotNull(opened);
            }
        }

        /// <summary>
        /// J005-02: the last update check becomes the update text; update errors fill the error pane.
        /// </summary>
        [Fact]
        public void PanelShowsTheLastUpdateCheckAndTheErrors()
        {
            // Written before the presenter is built, so the value is already there when the panel
            // reads the last check time.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(MainPresenter.LastUpdateCheckKey))
            {
                key.SetValue("LastUpdateCheckTime", "2026-01-02T03:04:05");
            }
            using (MainView view = new MainView())
            {
                new MainPresenter(view);
                view.Show();
                Assert.EndsWith("2026-01-02T03:04:05", view.updateString);
                // The setter is called from a thread-pool thread; if marshalling to the UI thread
                // hangs, Wait returns false after 30 s and the test fails instead of sticking.
                Assert.True(Task.Run(() => view.updateString = new string('x', 400)).Wait(TimeSpan.FromSeconds(30)));
                // A 400-character text is cut short and ends in an ellipsis.
                Assert.EndsWith("x...", view.updateString);
                view.updateInfo = new List<LogError> { new LogError { Text = "a", Message = "b" }, new LogError { Text = "c", Message = "d" } };
                Control pane = view.Controls.Find("mastererrorpane", true).Single();
                // The pane holds one control more than there are errors: two errors give 3 here,
                // and one error gives 2 in the next test.
                Assert.Equal(3, pane.Controls.Count);
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(MainPresenter.LastUpdateCheckKey))
            {
                key.DeleteValue("LastUpdateCheckTime");
            }
        }

        /// <summary>
        /// J005-02: an install the updater recorded as failed in its install-status file is listed in the error pane; an
        /// empty file (an interrupted write) lists nothing and the panel still opens.
        /// </summary>
        [Fact]
        public void PanelListsTheUpdatersFailedInstalls()
        {
            // The catalogue lists one entry, number 1 at version 2.0, and no plugin.msi file is
            // added to it. After the check, the private WriteInstallStatusJson is invoked by
            // reflection to produce the install-status file that the panel reads and that the
            // finally block later deletes.
            using (new Catalogue(Catalogue.Entry(1, Guid.NewGuid().ToString(), "2.0", "plugin.msi")))
            {
                MainPage page = new MainPage();
                page.VerifyAndCheckForUpdates(false, false);
                page.GetType().GetMethod("WriteInstallStatusJson", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { 0, false });
            }
            // The status file outlives the catalogue, so it is deleted in finally whatever the
            // assertions do.
            try
            {
                using (MainView view = new MainView())
                {
                    new MainPresenter(view);
                    view.Show();
                    // The failed install shows up as a single error, so the pane has two controls.
                    Assert.Equal("Plugin 1", view.updateInfo.Single().Text);
                    Assert.Equal(2, view.Controls.Find("mastererrorpane", true).Single().Controls.Count);
                }
                // After the file is truncated to zero bytes the presenter must still construct and
                // give a non-null, empty list, since Assert.Empty would throw on null.
                File.WriteAllText(MainPresenter.InstallInfoPath, string.Empty);
                using (MainView view = new MainView())
                {
                    new MainPresenter(view);
                    Assert.Empty(view.updateInfo);
                }
            }
            finally
            {
                File.Delete(MainPresenter.InstallInfoPath);
            }
        }

        /// <summary>
        /// J005-01, J005-04 under Mono: the panel as the program opens it docks its panes, so the gateway list and OK lie
        /// inside the pane that shows them.
        /// </summary>
        [Fact]
        public void PanelFromTheStartShowsTheGatewayListAndOk()
        {
            // One gateway key under store sr1 gives the panel a gateway list to show.
            string store = MainPresenter.StoreKey + @"\sr1";
            Registry.CurrentUser.CreateSubKey(store + @"\Gateways\gw1").Dispose();
            bool shown = false;
            Timer timer = new Timer { Interval = 200 };
            // The timer ticks inside the message loop run by the program's entry point. On first
            // finding the MainView it stops itself so the check runs once. It maps each control's
            // rectangle through screen coordinates into the pane's client space and tests that it
            // lies wholly inside the pane. It then closes the view, which lets the entry point
            // return.
            timer.Tick += (sender, e) =>
            {
                MainView view = Application.OpenForms.OfType<MainView>().FirstOrDefault();
                if (view != null)
                {
                    timer.Stop();
                    Control pane = view.Controls.Find("middlePane", true).Single();
                    shown = new[] { "comboAg", "OK" }.Select(name => view.Controls.Find(name, true).Single())
                        .All(c => pane.ClientRectangle.Contains(pane.RectangleToClient(c.RectangleToScreen(c.ClientRectangle))));
                    view.Close();
                }
            };
            timer.Start();
            try
            {
                // Runs the program's own Main on this thread; null arguments fit only a
                // parameterless Main.
                typeof(MainView).Assembly.EntryPoint.Invoke(null, null);
            }
            finally
            {
                timer.Dispose();
                // Removes sr1 and the gateway under it even when the check failed.
                Registry.CurrentUser.DeleteSubKeyTree(store);
            }
            // shown stays false if the view never appeared or either control lay outside the pane.
            Assert.True(shown);
        }

        /// <summary>
        /// J005-04: the store's gateways fill the combo with the default selected; choosing another and OK makes it the default.
        /// </summary>
        [Fact]
        public void ChosenGatewayBecomesTheDefault()
        {
            string store = MainPresenter.StoreKey + @"\sr1";
            foreach (string gateway in new[] { "gw1", "gw2" })
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(store + @"\Gateways\" + gateway))
                {
                    // bool.ToString() stores the string 'True' for gw1 and 'False' for gw2.
                    key.SetValue("IsDefault", (gateway == "gw1").ToString());
                }
            }
            try
            {
                using (MainView view = new MainView())
                {
                    new MainPresenter(view);
                    view.Show();
                    ComboBox combo = (ComboBox)view.Controls.Find("comboAg", true).Single();
                    Button ok = (Button)view.Controls.Find("OK", true).Single();
                    Assert.Equal("gw1", combo.SelectedItem);
                    // OK starts disabled. PerformClick does nothing on a disabled button, so the
                    // later IsDefault check also shows that choosing gw2 enabled it.
                    Assert.False(ok.Enabled);
                    combo.SelectedItem = "gw2";
                    ok.PerformClick();
                }
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(store + @"\Gateways\gw2"))
                {
                    // The view has been disposed before this read, so the value is the one OK
                    // wrote.
                    Assert.Equal("True", key.GetValue("IsDefault"));
                }
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(store);
            }
        }

        /// <summary>
        /// J005-05: with the user in control, Save writes the choice to the user policy, which the dialog shows when
        /// opened again ("use the admin's choice" with a store too); an admin command-line policy locks the choices.
        /// </summary>
        [Fact]
        public void AutoUpdateSaveWritesTheUserPolicyUnlessLocked()
        {
            // The first form saves No, which lands as the string 'False' under Enable in the user
            // policy.
            using (AutoUpdate form = new AutoUpdate())
            {
                form.Show();
                Assert.NotNull(Get<PictureBox>(form, "pictureBox1").Image);
                Get<RadioButton>(form, "radioButtonNo").Checked = true;
                Get<Button>(form, "btnSave").PerformClick();
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UserPolicy))
            {
                Assert.Equal("False", key.GetValue("Enable"));
            }
            // A fresh form reads the saved policy back.
            using (AutoUpdate form = new AutoUpdate())
            {
                form.Show();
                Assert.True(Get<RadioButton>(form, "radioButtonNo").Checked);
            }
            // A GUID-named site key with a configUrl value gives the dialog a store to find, so
            // UseAdmin can select the admin choice.
            string site = @"Software\Obrotro\Dazzle\Sites\" + Guid.NewGuid().ToString("N");
            Registry.CurrentUser.CreateSubKey(site).SetValue("configUrl", "http://127.0.0.1:1/Obrotro/Store/discovery");
            Registry.CurrentUser.CreateSubKey(UserPolicy).SetValue("UseAdmin", "True");
            using (AutoUpdate form = new AutoUpdate())
            {
                form.Show();
                Assert.True(Get<RadioButton>(form, "rB_AdminSettings").Checked);
            }
            // Both keys are removed before the last form, so only the Moq policy owner decides its
            // state.
            Registry.CurrentUser.DeleteSubKeyTree(site);
            Registry.CurrentUser.DeleteSubKeyTree(UserPolicy);
            var owner = new Mock<INativeUpdaterHelperStub>();
            // Moq makes the policy owner AUTOUPADTE_POLICY_OWNER_FILE for every call.
            owner.Setup(o => o.GetAutoUpdatePolicyOwner()).Returns(AUTOUPADTE_POLICY_OWNER.AUTOUPADTE_POLICY_OWNER_FILE);
            using (AutoUpdate form = new AutoUpdate())
            {
                // Set before Show, the point at which the earlier forms took on their registry
                // state.
                form.SetNativeUpdaterHelperStub(owner.Object);
                form.Show();
                Assert.False(Get<RadioButton>(form, "radioButtonYes").Enabled);
                Assert.False(Get<Button>(form, "btnSave").Enabled);
            }
        }

        /// <summary>
        /// J005-06: with channels offered, the bootstrap validation answers the dialog (WM_COPYDATA), and saving another
        /// channel stores it and starts an update check.
        /// </summary>
        [Fact]
        public void ChannelValidationAnswersAndAnotherChannelIsSaved()
        {
            // channelsConfig set to 1 makes the dialog offer channels and run its validation.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Obrotro\Settings\ICA Client\autoUpdate"))
            {
                key.SetValue("channelsConfig", "1");
            }
            // A Moq IAutoUpdateHelper with no setups only records calls, and CheckForUpdatesUtil
            // is verified at the end.
            var helper = new Mock<IAutoUpdateHelper>();
            try
            {
                using (AutoUpdate form = new AutoUpdate())
                {
                    form.SetAutoUpdateHelper(helper.Object);
                    form.Show();
                    // The progress bar is disposed once validation has answered. Until gives up
                    // silently after 20 s, hence the assertion that follows.
                    Until(() => Get<ProgressBar>(form, "progressBar1").IsDisposed);
                    Assert.True(Get<ProgressBar>(form, "progressBar1").IsDisposed);
                    Timer accept = new Timer { Interval = 200 };
                    // Choosing a channel raises a confirmation box, which this timer finds by its
                    // type name MessageBoxForm, as the type is not referenced directly. Setting
                    // DialogResult to OK closes the box.
                    accept.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList().ForEach(f => f.DialogResult = DialogResult.OK);
                    accept.Start();
                    Get<ComboBox>(form, "updateChannelsDropdown").SelectedValue = 3;
                    accept.Dispose();
                    // Once the change is accepted, the caution label is visible.
                    Assert.True(Get<Label>(form, "channelCautionLabel").Visible);
                    Get<Button>(form, "btnSave").PerformClick();
                }
                // Read back through AutoUpdateConfigHelper because the form is already disposed.
                Assert.Equal(3, AutoUpdateConfigHelper.AutoUpdateConfig().GetConfiguredAutoUpdateChannel());
                helper.Verify(h => h.CheckForUpdatesUtil(), Times.Once());
            }
            finally
            {
                // Both the settings tree and the stored channel value are removed; DeleteValue
                // with false tolerates a missing value.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Obrotro\Settings\ICA Client\autoUpdate");
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AutoUpdateConfigHelper.ChannelKey))
                {
                    key.DeleteValue(AutoUpdateConfigHelper.ChannelValue, false);
                }
            }
        }

        /// <summary>
        /// J005-07: "check now" asks the updater service on a machine-wide install, else runs the updater from a copy.
        /// </summary>
        [Fact]
        public void CheckNowGoesToTheServiceOrToACopyOfTheUpdater()
        {
            // Moq answers IsPreviousAdminInstall with true for the first click, so that click goes
            // to CheckForUpdates.
            var helper = new Mock<IAutoUpdateHelper>();
            var native = new Mock<INativeUpdaterHelperStub>();
            native.Setup(n => n.IsPreviousAdminInstall()).Returns(true);
            using (AutoUpdate form = new AutoUpdate())
            {
                form.SetAutoUpdateHelper(helper.Object);
                form.SetNativeUpdaterHelperStub(native.Object);
                // The private link handler is invoked directly, and the form is never shown.
                Call(form, "linkLabel_here_LinkClicked");
                // In Moq the newer setup replaces the earlier one. CopyAUBinariesToTempLoc now
                // appends /tmp/au to the StringBuilder it gets, and that text is what the second
                // click passes on.
                native.Setup(n => n.IsPreviousAdminInstall()).Returns(false);
                native.Setup(n => n.CopyAUBinariesToTempLoc(It.IsAny<System.Text.StringBuilder>())).Callback<System.Text.StringBuilder>(s => s.Append("/tmp/au"));
                Call(form, "linkLabel_here_LinkClicked");
            }
            // Each path is taken exactly once, one per click.
            helper.Verify(h => h.CheckForUpdates(), Times.Once());
            helper.Verify(h => h.AdminCheckForUpdates("/tmp/au"), Times.Once());
        }

        /// <summary>
        /// J005-08: Save writes the user's DPI choice; a machine policy locks the dialog and shows the policy's value.
        /// </summary>
        [Fact]
        public void DpiSaveWritesTheUserValueUnlessPolicySetsIt()
        {
            // Choosing Yes saves Enable_DPI; the assertion compares it with the int 1, so the
            // value must come back as a DWORD, not a string.
            using (DPISettingsOptionForm form = new DPISettingsOptionForm())
            {
                form.Show();
                Get<RadioButton>(form, "radioButtonYes").Checked = true;
                Get<Button>(form, "btnSave").PerformClick();
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(DpiKey))
            {
                Assert.Equal(1, key.GetValue("Enable_DPI"));
            }
            // The user key is removed so that only the policy decides the next form.
            Registry.CurrentUser.DeleteSubKeyTree(DpiKey);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DpiPolicy))
            {
                // Written as a DWORD under LocalMachine; the finally block removes it.
                key.SetValue("Enable_DPI", 2, RegistryValueKind.DWord);
            }
            try
            {
                using (DPISettingsOptionForm form = new DPISettingsOptionForm())
                {
                    form.Show();
                    // Under the policy the OS-resolution option is shown selected, and Yes cannot
                    // be changed.
                    Assert.True(Get<RadioButton>(form, "radioButtonOSResolution").Checked);
                    Assert.False(Get<RadioButton>(form, "radioButtonYes").Enabled);
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(DpiPolicy);
            }
        }

        /// <summary>
        /// J005-09: the keyboard tab reads and writes the session INI file (APPSRV.INI, [WFClient]).
        /// </summary>
        [Fact]
        public void KeyboardTabReadsAndWritesTheSessionIniFile()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ICAClient");
            string ini = Path.Combine(folder, "APPSRV.INI");
            // Created if missing, so the INI can be written.
            Directory.CreateDirectory(folder);
            // LocalIME appears in two sections so the test can show that only [WFClient] is read
            // and edited; lines end in \n.
            File.WriteAllText(ini, "[Other]\nLocalIME=0\n[WFClient]\nLocalIME=1\nVersion=2\n");
            try
            {
                using (LocalKeyboardLayoutForm form = new LocalKeyboardLayoutForm())
                {
                    form.Show();
                    // LocalIME=1 in [WFClient] selects the local IME option.
                    Assert.True(Get<RadioButton>(form, "keyboardRadioButtonLocalIME").Checked);
                    Get<RadioButton>(form, "keyboardRadioButtonServerDefault").Checked = true;
                    Get<Button>(form, "btnSave").PerformClick();
                }
                // The server-default choice turns LocalIME in [WFClient] from 1 to 0 and appends
                // KeyboardLayout=(Server Default) after that section's last line. [Other] and
                // Version stay as they were, and the exact match also fixes line order and the \n
                // endings.
                Assert.Equal("[Other]\nLocalIME=0\n[WFClient]\nLocalIME=0\nVersion=2\nKeyboardLayout=(Server Default)\n", File.ReadAllText(ini));
            }
            finally
            {
                // Only the file is deleted; the folder stays.
                File.Delete(ini);
            }
        }

        /// <summary>
        /// J005-10: the language-bar tab writes DisableLanguageBar for the sessions; a policy toggle removes the tab.
        /// </summary>
        [Fact]
        public void LanguageBarChoiceIsSavedUnlessThePolicyTurnsItOff()
        {
            using (LocalKeyboardLayoutForm form = new LocalKeyboardLayoutForm())
            {
                form.Show();
                // Choosing No saves DisableLanguageBar as the DWORD 1 under the user's LocalIME
                // key.
                Get<RadioButton>(form, "languageBarRadioButtonNo").Checked = true;
                Get<Button>(form, "btnSave").PerformClick();
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(LanguageBarKey))
            {
                Assert.Equal(1, key.GetValue("DisableLanguageBar"));
            }
            Registry.CurrentUser.DeleteSubKeyTree(LanguageBarKey);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyboardPolicy))
            {
                // The policy value is the string '1' under LocalMachine.
                key.SetValue("ToggleOffLanguageBarFeature", "1");
            }
            try
            {
                using (LocalKeyboardLayoutForm form = new LocalKeyboardLayoutForm())
                {
                    form.Show();
                    // With the feature toggled off, only one tab page is left.
                    Assert.Single(Get<TabControl>(form, "tabKeyboardLanguageBar").TabPages);
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(KeyboardPolicy);
            }
        }
    }
}
