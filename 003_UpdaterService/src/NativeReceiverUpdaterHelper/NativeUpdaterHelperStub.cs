using System.IO;
using System.Text;
using Microsoft.Win32;
using UpdaterServiceUtility;
using UpdaterServiceUtility.Models;

namespace NativeReceiverUpdaterHelper
{
    public interface INativeUpdaterHelperStub
    {
        AUTOUPADTE_POLICY_OWNER GetAutoUpdatePolicyOwner();
        bool IsPreviousAdminInstall();
        void CopyAUBinariesToTempLoc(StringBuilder tempPath);
    }

    public class NativeUpdaterHelperStub : INativeUpdaterHelperStub
    {
        /// <summary>
        /// The admin's command-line policy (written by TorteZo /key=value) owns the setting; otherwise the user policy
        /// (PrefPanel's auto-update dialog): handed to the admin ("UseAdmin" True) is the registry owner, updates turned
        /// off ("Enable" False) the user's own choice, else the user is in control.
        /// </summary>
        public AUTOUPADTE_POLICY_OWNER GetAutoUpdatePolicyOwner()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\ICA Client\AutoUpdate\Commandline Policy"))
            {
                if (key != null && key.ValueCount > 0)
                {
                    return AUTOUPADTE_POLICY_OWNER.AUTOUPADTE_POLICY_OWNER_FILE;
                }
            }
            if (UpdaterHelper.IsUserPolicy("UseAdmin", "True"))
            {
                return AUTOUPADTE_POLICY_OWNER.AUTOUPADTE_POLICY_OWNER_REGISTRY;
            }
            return UpdaterHelper.IsUserPolicy("Enable", "False") ? AUTOUPADTE_POLICY_OWNER.AUTOUPADTE_POLICY_OWNER_USER : AUTOUPADTE_POLICY_OWNER.AUTOUPADTE_POLICY_OWNER_USER_CONTROL;
        }

        public bool IsPreviousAdminInstall()
        {
            return NativeUpdaterHelper.IsPreviousAdminInstall();
        }

        /// <summary>
        /// Copies the updater's files from the Receiver folder to a temporary folder and appends that folder's path.
        /// </summary>
        public void CopyAUBinariesToTempLoc(StringBuilder tempPath)
        {
            string receiverFolder = new RegistryValues().GetReceiverFolderPath();
            string target = Path.Combine(Path.GetTempPath(), "ObrotroAutoUpdate", "Updater");
            Directory.CreateDirectory(target);
            foreach (var binary in Constants.AutoUpdateBinaries)
            {
                string source = Path.Combine(receiverFolder, binary.Key);
                if (File.Exists(source))
                {
                    File.Copy(source, Path.Combine(target, binary.Value), true);
                }
            }
            tempPath.Append(target);
        }
    }
}
