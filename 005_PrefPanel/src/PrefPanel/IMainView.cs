using System.Collections.Generic;
using System.Windows.Forms;

namespace PrefPanel
{
    /// <summary>
    /// Asks for the plug-ins to list, the gateways (null-terminated, or null for none) and the selected gateway.
    /// </summary>
    public delegate List<PluginType> AdvanceLinkClicked(out string[] agList, out uint selectedIndex);

    /// <summary>
    /// Builds the settings menu of the plug-in whose store key is given.
    /// </summary>
    public delegate ContextMenu PluginLabelClicked(string pluginStore, Form owner);

    public delegate void AgSelectionChanged(string accessGateway);

    /// <summary>
    /// A plug-in link of the panel.
    /// </summary>
    public class PluginType
    {
        public string name;
        public string prefLabel;
        public string pluginStore;
        public bool isEnabled;
    }

    /// <summary>
    /// An update error shown in the panel's error pane.
    /// </summary>
    public class LogError
    {
        public string Text { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// The panel as its presenter sees it.
    /// </summary>
    public interface IMainView
    {
        event AdvanceLinkClicked advanceLinkClicked;
        event PluginLabelClicked PluginLabelClicked;
        event AgSelectionChanged AgSelectionChanged;
        event System.EventHandler OkButtonClicked;
        string versionString { get; set; }
        string updateString { get; set; }
        List<LogError> updateInfo { get; set; }
    }
}
