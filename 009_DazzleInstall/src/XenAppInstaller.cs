/*
 * Handles jobs whose first client type is radeOffline, radeOnline or ica30: it fills in the job's
 * launcher settings and passes the job to Env.Installer, which also supplies installed-app data.
 * ConfigureTemplate builds the launcher argument list from the job's client types. Install reports
 * a successful offline install as InProgress_PreLaunchRequired instead of Succeeded. CanInstall
 * checks that the matching client program is configured, and the two static launch-string methods
 * build argument strings of flags followed by values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dazzle;
using Dazzle.Model;
using Dazzle.Install;
using Dazzle.ResourceProvider;


namespace Dazzle.Install
{
    public class XenAppInstaller : IAppInstaller
    {
        //supported client types
        public const string STR_ClientType_OfflineRade = "radeOffline";
        public const string STR_ClientType_OnlinePNARade = "radeOnline";
        public const string STR_ClientType_PNAIca30 = "ica30";
        
        //non interactive
        public IList<InstalledAppData> GetInstalledAppData()
        {
            return Env.Installer.InstalledApps;
        }

        public InstalledAppData LoadAppFromRegKey(string regkey)
        {
            return Env.Installer.LoadAppFromRegKey(regkey);
        }

        public InstallerJob.Status Install(InstallerJob template)
        {
            bool dodownload = false;
            // Returning InProgress_TryNextInstaller for other client types lets
            // InstallAPI._Install move on to the next installer.
            if (!ConfigureTemplate(template, ref dodownload))
                return InstallerJob.Status.InProgress_TryNextInstaller;

            var returnValue = Env.Installer.Install(template);
            if (returnValue == InstallerJob.Status.Succeeded)
            {
                // dodownload is set only for an offline client type, so only those jobs report
                // InProgress_PreLaunchRequired.
                if (dodownload)
                {
                    returnValue = InstallerJob.Status.InProgress_PreLaunchRequired;
                }
            }

            return returnValue;
        }
        
        /// <param name="Rid">rid</param>
        /// <param name="vpnAddress">if not null or empty is straightaway added as args</param>
        public static string GetIcaLaunchString(string Rid, string idForICALaunch, string vpnAddress, bool prelaunch)
        {
            // Example: Rid R, id X, no VPN and prelaunch true give -launch -s, the provider id of
            // R, -ObrotroID R -ica -preLaunch X -cmdline, joined by Utils.ToArgList.
            var StringList = new List<string>();
            StringList.Add("-launch");

            if (!string.IsNullOrEmpty(vpnAddress))
            {
                StringList.Add("-vpn");
                StringList.Add(vpnAddress);
            }

            StringList.Add("-s");
            StringList.Add(ResourceUtils.ProviderIdFromRID(Rid));
            StringList.Add("-ObrotroID");
            StringList.Add(Rid);
            StringList.Add("-ica");
            if(prelaunch) StringList.Add("-preLaunch");
            StringList.Add(idForICALaunch);            
            StringList.Add("-cmdline");

            return Utils.ToArgList(StringList, 0);
        }

        // The arguments to the launch string is the resource id and the path to the content which needs to be shelled.
        public static string GetContentLaunchString(string Rid, string content, string ssonaddress)
        {
            var StringList = new List<string>();
            StringList.Add("-launch");
            StringList.Add("-ObrotroID");
            StringList.Add(Rid);
            
            StringList.Add("-content");
            StringList.Add(content);
            // A null ssonaddress leaves out -ssoUrl, but an empty string still adds it.
            // GetIcaLaunchString, by contrast, also skips an empty vpnAddress.
            if (ssonaddress != null )
            {
                StringList.Add("-ssoUrl");
                StringList.Add(ssonaddress);
            }
            return Utils.ToArgList(StringList, 0);
        }

        public static bool ConfigureTemplate(InstallerJob template, ref bool dodownload)
        {
            // Only the first client type decides whether this installer takes the job, though the
            // later types still add flags in the loop below. InstallAPI._Install calls installers
            // only while ClientTypes is non-empty.
            if (template.ClientTypes[0] != STR_ClientType_OfflineRade && template.ClientTypes[0] != STR_ClientType_OnlinePNARade && template.ClientTypes[0] != STR_ClientType_PNAIca30)
                return false;

            //Launcher
            template.LauncherProgram = Config.AppPickerProg;
            template.LauncherProgramArgs.Add("-launch");
            if (template.StartVPN)
            {
                template.LauncherProgramArgs.Add("-vpn");
                template.LauncherProgramArgs.Add(template.StorefrontAddress);
            }

            //Protocol: 
            template.regLauncherKey = @"Software\Obrotro\Dazzle";
            template.regLauncherValue = "Launcher";

            // The provider and id arguments are added once for the online types, before the
            // per-type flags.
            if (template.ClientTypes.Contains(STR_ClientType_PNAIca30) || template.ClientTypes.Contains(STR_ClientType_OnlinePNARade))
            {
                template.LauncherProgramArgs.Add("-s");
                template.LauncherProgramArgs.Add(ResourceUtils.ProviderIdFromRID(template.GalretiaId));
                template.LauncherProgramArgs.Add("-ObrotroID");
                template.LauncherProgramArgs.Add(template.GalretiaId);
            }

            // Each client type adds its own flag, so a job with several types gets several flags.
            // Example: [radeOffline, ica30] yields -launch -s, the provider id, -ObrotroID id
            // -offlinerade id -ica icaId -cmdline.
            foreach (String type in template.ClientTypes)
            {
                if (type == STR_ClientType_OfflineRade)
                {
                    template.LauncherProgramArgs.Add("-offlinerade");
                    template.LauncherProgramArgs.Add(template.GalretiaId);
                    // Offline rade also adds two registry properties and sets dodownload, which
                    // Install turns into PreLaunchRequired.
                    template.RegPropertiesToAdd.Add(new KeyValuePair<string, object>("RadeDeployApp", "true"));
                    template.RegPropertiesToAdd.Add(new KeyValuePair<string, object>("UpdatePackage", "true"));
                    dodownload = true;
                }

                if (type == STR_ClientType_OnlinePNARade)
                {
                    template.LauncherProgramArgs.Add("-onlinerade");
                    template.LauncherProgramArgs.Add(template.IDForRadeLaunch);
                }

                if (type == STR_ClientType_PNAIca30)
                {
                    template.LauncherProgramArgs.Add("-ica");
                    template.LauncherProgramArgs.Add(template.IDForICALaunch);
                }
            }
            // -cmdline always ends the list.
            template.LauncherProgramArgs.Add("-cmdline");
            return true;
        }

        public bool Uninstall(IResource resource)
        {
            return Uninstaller.UnInstall(resource);
        }
        public bool CanInstall(IResource resource, IList<string> clientTypes)
        {
            // Make sure the client that is required is up; we need this check here because the installers not necessarily
            // looked up just befre the launch. We need to make sure the launch will succeed thatis why.
            bool hasRade = !(string.IsNullOrEmpty (Config.ObrotroRadeProg));
            bool hasIca = (Config.ICALaunchMethod != ICALaunchMethod.None);
            return (clientTypes.Contains(STR_ClientType_OfflineRade) && hasRade) ||
                   (clientTypes.Contains(STR_ClientType_OnlinePNARade) && hasRade) ||
                   (clientTypes.Contains(STR_ClientType_PNAIca30) && hasIca);
        }

        public string ImpliedClientTypeFromKeywords(IEnumerable<string> keywords)
        {
            // This installer never implies a client type, so InstallAPI asks the next installer.
            return null;
        }
    }
}
