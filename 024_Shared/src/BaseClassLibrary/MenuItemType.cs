namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// Items the program adds to the receiver's tray menu; the value comes back as the menu
    /// action's parameter (101 opens the program, as MainForm's param_show).
    /// </summary>
    public enum MenuItemType
    {
        LaunchSelfService = 101
    }
}
