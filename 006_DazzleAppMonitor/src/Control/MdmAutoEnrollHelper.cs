using System;
using System.DirectoryServices.AccountManagement;
using System.Runtime.InteropServices;
using System.Text;

namespace Dazzle.AppMonitor.Control
{
    /// <summary>
    /// Device-management enrolment through Windows (mdmregistration.dll) for the signed-in user:
    /// the management service is discovered from the user's UPN; its authentication page is the
    /// terms the user accepts.
    /// </summary>
    internal class MdmAutoEnrollHelper : IAutoEnrollHelper
    {
        private string userPrincipalName;
        private string mdmServiceUri;

        public bool IsDeviceManagement
        {
            get { return !string.IsNullOrEmpty(mdmServiceUri); }
        }

        public string TermsOfUseUri { get; private set; }

        public bool Initialize()
        {
            userPrincipalName = UserPrincipal.Current.UserPrincipalName;
            IntPtr info;
            if (DiscoverManagementService(userPrincipalName, out info) != 0 || info == IntPtr.Zero)
            {
                return false;
            }
            var service = (ManagementServiceInfo)Marshal.PtrToStructure(info, typeof(ManagementServiceInfo));
            mdmServiceUri = service.MdmServiceUri;
            TermsOfUseUri = service.AuthenticationUri;
            return true;
        }

        public bool GetMdmEnrollState()
        {
            bool registered;
            return IsDeviceRegisteredWithManagement(out registered, 0, null) == 0 && registered;
        }

        public void EnrollWithMdmManagement()
        {
            RegisterDeviceWithManagement(userPrincipalName, mdmServiceUri, null);
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ManagementServiceInfo
        {
            public string MdmServiceUri;
            public string AuthenticationUri;
        }

        [DllImport("mdmregistration.dll", CharSet = CharSet.Unicode)]
        private static extern int DiscoverManagementService(string pszUPN, out IntPtr ppMgmtInfo);

        [DllImport("mdmregistration.dll", CharSet = CharSet.Unicode)]
        private static extern int IsDeviceRegisteredWithManagement(out bool pfIsDeviceRegisteredWithManagement, int cchUPN, StringBuilder pszUPN);

        [DllImport("mdmregistration.dll", CharSet = CharSet.Unicode)]
        private static extern int RegisterDeviceWithManagement(string pszUPN, string ppszMDMServiceUri, string ppzsAccessToken);
    }
}
