namespace Dazzle.AppMonitor
{
    /// <summary>
    /// The taskbar jump list that WorkspaceJumplist fills (JumplistImpl on Windows).
    /// </summary>
    public interface IJumplist
    {
        bool Create();
        void CustomCategory(string category_name);
        void Link(string path, string name, string iconPath = null, string arguments = null);
        void AddCustomCategories();
        void Refresh();
    }
}
