namespace Dazzle.Model
{
    /// <summary>
    /// What the program's UI is doing.
    /// </summary>
    public enum UIState
    {
        Idle,
        OpenAppPicker,
        StartingApp,
        StateShowingBubble,
        StateShowingWorkspace,
        ConfigLiveInDesktop,
        SelfServicePure,
        Closing
    }
}
