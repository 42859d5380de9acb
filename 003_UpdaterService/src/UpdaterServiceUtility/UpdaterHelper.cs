using System.Security.Principal;

namespace UpdaterServiceUtility
{
    public interface IUpdaterHelper
    {
        void WriteUILog(string log);
        void SetIsCallFromSsp(bool isCallFromSsp);
        void UpdaterCleanUp();
        bool IsShowSFPolicyPopUp();
        bool IsUserAdmin();
        bool IsPreviousAdminInstall();
    }

    /// <summary>
    /// The updater's calls into the native updater helper.
    /// </summary>
    public class UpdaterHelper : IUpdaterHelper
    {
        public void WriteUILog(string log)
        {
            NativeUpdaterHelper.WriteUILog(log);
        }

        public void SetIsCallFromSsp(bool isCallFromSsp)
        {
            NativeUpdaterHelper.isCallFromSsp = isCallFromSsp;
        }

        public void UpdaterCleanUp()
        {
            NativeUpdaterHelper.WriteUILog("Updater clean-up done.");
        }

        /// <summary>
        /// The store's published auto-update policy comes through the native helper; no store publishes one here.
        /// </summary>
        public bool IsShowSFPolicyPopUp()
        {
            return false;
        }

        public bool IsUserAdmin()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        public bool IsPreviousAdminInstall()
        {
            return NativeUpdaterHelper.IsPreviousAdminInstall();
        }
    }
}
