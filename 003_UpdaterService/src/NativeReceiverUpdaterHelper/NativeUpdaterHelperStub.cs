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
        /// The admin's command-line policy (written by TorteZo /key=value) owns the setting; otherwise the user does.
        /// </summary>
        public AUTOUPADTE_POLICY_OWNER GetAutoUpdatePolicyOwner()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\ICA Client\AutoUpdate\Commandline Policy"))
            {
                return key != null && key.ValueCount > 0 ? AUTOUPADTE_POLICY_OWNER.AUTOUPADTE_POLICY_OWNER_FILE : AUTOUPADTE_POLICY_OWNER.AUTOUPADTE_POLICY_OWNER_USER_CONTROL;
            }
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
