using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Analytics.Helpers;
using Microsoft.Win32;
using Newtonsoft.Json;
using PrefPanel.Properties;
using UpdaterServiceUtility;
using UtilityDotNet;

namespace PrefPanel
{
    /// <summary>
    /// The presenter behind the panel: the client's own settings as its plug-in link, whose menu opens the auto-update,
    /// DPI and keyboard dialogs, the gateways of the first store that has any, the default one selected, and the installs
    /// the updater recorded as failed.
    /// </summary>
    public class MainPresenter
    {
        public const string ClientPluginStore = "ICA Client";
        public const string StoreKey = @"Software\Obrotro\Receiver\SR\Store";
        public const string LastUpdateCheckKey = @"Software\Obrotro\AutoUpdate";

        private readonly IMainView m_view;
        private string m_gatewaysKey;
        private string m_selectedGateway;

        public MainPresenter(IMainView view)
        {
            m_view = view;
            m_view.versionString = typeof(MainPresenter).Assembly.GetName().Version.ToString();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(LastUpdateCheckKey))
            {
                object lastCheck = key?.GetValue("LastUpdateCheckTime");
                m_view.updateString = lastCheck == null ? null : Resources.plugins_last_update_check + " " + lastCheck;
            }
            m_view.updateInfo = FailedInstalls();
            m_view.advanceLinkClicked += ListPlugins;
            m_view.PluginLabelClicked += PluginMenu;
            m_view.AgSelectionChanged += gateway => m_selectedGateway = gateway;
            m_view.OkButtonClicked += (sender, e) => SaveDefaultGateway();
        }

        /// <summary>
        /// The updater's install-status file (022 MainPage.WriteInstallStatusJson): in the client's folder after a
        /// machine-wide install, else in the temp folder.
        /// </summary>
        public static string InstallInfoPath
        {
            get
            {
                string folder = NativeUpdaterHelper.IsPreviousAdminInstall() ? new GALRIZOHelper().GetProgramFilesObrotroLocation() : Path.GetTempPath();
                return Path.Combine(folder, "ObrotroPluginInstallInfo.json");
            }
        }

        /// <summary>
        /// The installers the last update recorded as failed: each one's name and version.
        /// </summary>
        public static List<LogError> FailedInstalls()
        {
            if (!File.Exists(InstallInfoPath))
            {
                return new List<LogError>();
            }
            try
            {
                // An empty or cut-off file (an interrupted write) gives null or throws: traced, nothing listed.
                PluginInstallInfo info = JsonConvert.DeserializeObject<PluginInstallInfo>(File.ReadAllText(InstallInfoPath));
                return info.Installers.Where(i => i.InstallStatus == InstallStatus.FAILED).Select(i => new LogError
                {
                    Text = string.IsNullOrEmpty(i.NameInAppConfig) ? i.NameInCatalog : i.NameInAppConfig,
                    Message = i.InstallerVersion
                }).ToList();
            }
            catch (Exception ex)
            {
                Tracer.WriteLine("Error occurred while reading the install status file " + InstallInfoPath + ": " + ex.Message);
                return new List<LogError>();
            }
        }

        /// <summary>
        /// The plug-in links, and the gateways of the first store that has a Gateways key (null-terminated).
        /// </summary>
        public List<PluginType> ListPlugins(out string[] agList, out uint selectedIndex)
        {
            agList = null;
            selectedIndex = 0;
            using (RegistryKey stores = Registry.CurrentUser.OpenSubKey(StoreKey))
            {
                foreach (string store in stores?.GetSubKeyNames() ?? new string[0])
                {
                    using (RegistryKey gateways = stores.OpenSubKey(store + @"\Gateways"))
                    {
                        string[] names = gateways?.GetSubKeyNames();
                        if (names == null || names.Length == 0)
                        {
                            continue;
                        }
                        m_gatewaysKey = StoreKey + "\\" + store + @"\Gateways";
                        for (uint i = 0; i < names.Length; i++)
                        {
                            using (RegistryKey gateway = gateways.OpenSubKey(names[i]))
                            {
                                if (string.Equals(gateway.GetValue("IsDefault")?.ToString(), "True", StringComparison.OrdinalIgnoreCase))
                                {
                                    selectedIndex = i;
                                }
                            }
                        }
                        agList = names.Concat(new string[] { null }).ToArray();
                        break;
                    }
                }
            }
            return new List<PluginType>
            {
                new PluginType { name = ClientPluginStore, prefLabel = Resources.setting_label, pluginStore = ClientPluginStore, isEnabled = true }
            };
        }

        /// <summary>
        /// The client's settings menu: each item opens its dialog over the panel. Other plug-ins have no menu here.
        /// </summary>
        public ContextMenu PluginMenu(string pluginStore, Form owner)
        {
            ContextMenu menu = new ContextMenu();
            if (pluginStore == ClientPluginStore)
            {
                menu.MenuItems.Add(DialogItem(Resources.autoupdate, () => new AutoUpdate(), owner));
                menu.MenuItems.Add(DialogItem(Resources.dpisettings, () => new DPISettingsOptionForm(), owner));
                menu.MenuItems.Add(DialogItem(Resources.LocalKeyboardLayout, () => new LocalKeyboardLayoutForm(), owner));
            }
            return menu;
        }

        private static MenuItem DialogItem(string text, Func<Form> dialog, Form owner)
        {
            return new MenuItem(text, (sender, e) =>
            {
                using (Form form = dialog())
                {
                    form.ShowDialog(owner);
                }
            });
        }

        /// <summary>
        /// Marks the chosen gateway as the store's default (IsDefault True) and the others not.
        /// </summary>
        public void SaveDefaultGateway()
        {
            if (m_gatewaysKey == null || m_selectedGateway == null)
            {
                return;
            }
            using (RegistryKey gateways = Registry.CurrentUser.OpenSubKey(m_gatewaysKey))
            {
                foreach (string name in gateways?.GetSubKeyNames() ?? new string[0])
                {
                    using (RegistryKey gateway = gateways.OpenSubKey(name, true))
                    {
                        gateway.SetValue("IsDefault", (name == m_selectedGateway).ToString());
                    }
                }
            }
        }
    }
}
