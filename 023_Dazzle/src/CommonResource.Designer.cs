namespace Dazzle {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class CommonResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal CommonResource() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Dazzle.CommonResource", typeof(CommonResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AuthDialogDescription {
            get {
                return ResourceManager.GetString("AuthDialogDescription", resourceCulture);
            }
        }
        
        public static string CopyTextToClipBoard {
            get {
                return ResourceManager.GetString("CopyTextToClipBoard", resourceCulture);
            }
        }
        
        public static string CouldNotConnectToWorkstation {
            get {
                return ResourceManager.GetString("CouldNotConnectToWorkstation", resourceCulture);
            }
        }
        
        public static string CouldNotStartApp {
            get {
                return ResourceManager.GetString("CouldNotStartApp", resourceCulture);
            }
        }
        
        public static string DisabledPublishedContent {
            get {
                return ResourceManager.GetString("DisabledPublishedContent", resourceCulture);
            }
        }
        
        public static string FarmUnReachable {
            get {
                return ResourceManager.GetString("FarmUnReachable", resourceCulture);
            }
        }
        
        public static string LaunchBoxMoreInfo {
            get {
                return ResourceManager.GetString("LaunchBoxMoreInfo", resourceCulture);
            }
        }
        
        public static string LaunchCurrentDesktop {
            get {
                return ResourceManager.GetString("LaunchCurrentDesktop", resourceCulture);
            }
        }
        
        public static string LaunchFailed {
            get {
                return ResourceManager.GetString("LaunchFailed", resourceCulture);
            }
        }
        
        public static string LaunchFailedAppUnavailable {
            get {
                return ResourceManager.GetString("LaunchFailedAppUnavailable", resourceCulture);
            }
        }
        
        public static string LaunchFailedAppUnavailableRemove {
            get {
                return ResourceManager.GetString("LaunchFailedAppUnavailableRemove", resourceCulture);
            }
        }
        
        public static string LaunchFailedCertificate {
            get {
                return ResourceManager.GetString("LaunchFailedCertificate", resourceCulture);
            }
        }
        
        public static string LaunchFailedInternalError {
            get {
                return ResourceManager.GetString("LaunchFailedInternalError", resourceCulture);
            }
        }
        
        public static string LaunchProgressUI_AwaitingRegistration {
            get {
                return ResourceManager.GetString("LaunchProgressUI_AwaitingRegistration", resourceCulture);
            }
        }
        
        public static string LaunchProgressUI_CheckingDisconnectedSessions {
            get {
                return ResourceManager.GetString("LaunchProgressUI_CheckingDisconnectedSessions", resourceCulture);
            }
        }
        
        public static string LaunchProgressUI_ConnectionLeaseResolution {
            get {
                return ResourceManager.GetString("LaunchProgressUI_ConnectionLeaseResolution", resourceCulture);
            }
        }
        
        public static string LaunchProgressUI_FetchingInfo {
            get {
                return ResourceManager.GetString("LaunchProgressUI_FetchingInfo", resourceCulture);
            }
        }
        
        public static string LaunchProgressUI_FindingResourceUrl {
            get {
                return ResourceManager.GetString("LaunchProgressUI_FindingResourceUrl", resourceCulture);
            }
        }
        
        public static string LaunchProgressUI_Opening {
            get {
                return ResourceManager.GetString("LaunchProgressUI_Opening", resourceCulture);
            }
        }
        
        public static string LaunchProgressUI_OpeningApp {
            get {
                return ResourceManager.GetString("LaunchProgressUI_OpeningApp", resourceCulture);
            }
        }
        
        public static string LaunchProgressUI_OpeningResource {
            get {
                return ResourceManager.GetString("LaunchProgressUI_OpeningResource", resourceCulture);
            }
        }
        
        public static string LaunchProgressUI_PoweringOnDesktop {
            get {
                return ResourceManager.GetString("LaunchProgressUI_PoweringOnDesktop", resourceCulture);
            }
        }
        
        public static string LaunchProgressUI_RetrievingICAFile {
            get {
                return ResourceManager.GetString("LaunchProgressUI_RetrievingICAFile", resourceCulture);
            }
        }
        
        public static string LaunchProgressUI_SettingUp {
            get {
                return ResourceManager.GetString("LaunchProgressUI_SettingUp", resourceCulture);
            }
        }
        
        public static string LaunchProgressUI_Show_Contacting_store {
            get {
                return ResourceManager.GetString("LaunchProgressUI_Show_Contacting_store", resourceCulture);
            }
        }
        
        public static string LaunchProgressUI_Starting {
            get {
                return ResourceManager.GetString("LaunchProgressUI_Starting", resourceCulture);
            }
        }
        
        public static string LaunchProgressUI_StartingDesktop {
            get {
                return ResourceManager.GetString("LaunchProgressUI_StartingDesktop", resourceCulture);
            }
        }
        
        public static string Launch_AppIsRevoked {
            get {
                return ResourceManager.GetString("Launch_AppIsRevoked", resourceCulture);
            }
        }
        
        public static string Launch_AppIsRevoked_WillRemove {
            get {
                return ResourceManager.GetString("Launch_AppIsRevoked_WillRemove", resourceCulture);
            }
        }
        
        public static string LogMsgDazzleWatchdogRestart {
            get {
                return ResourceManager.GetString("LogMsgDazzleWatchdogRestart", resourceCulture);
            }
        }
        
        public static string LogMsgMSInvalidStoreConfig {
            get {
                return ResourceManager.GetString("LogMsgMSInvalidStoreConfig", resourceCulture);
            }
        }
        
        public static string LogMsgMSUpdateStoreAdded {
            get {
                return ResourceManager.GetString("LogMsgMSUpdateStoreAdded", resourceCulture);
            }
        }
        
        public static string LogMsgMSUpdateStoreAltered {
            get {
                return ResourceManager.GetString("LogMsgMSUpdateStoreAltered", resourceCulture);
            }
        }
        
        public static string LogMsgMSUpdateStoreDeleted {
            get {
                return ResourceManager.GetString("LogMsgMSUpdateStoreDeleted", resourceCulture);
            }
        }
        
        public static string LogMsgUnexpectedExit {
            get {
                return ResourceManager.GetString("LogMsgUnexpectedExit", resourceCulture);
            }
        }
        
        public static string NoCredentialsSupplied {
            get {
                return ResourceManager.GetString("NoCredentialsSupplied", resourceCulture);
            }
        }
        
        public static string NotDownloaded {
            get {
                return ResourceManager.GetString("NotDownloaded", resourceCulture);
            }
        }
        
        public static string NotLicensed {
            get {
                return ResourceManager.GetString("NotLicensed", resourceCulture);
            }
        }
        
        public static string ReconnectingToResource {
            get {
                return ResourceManager.GetString("ReconnectingToResource", resourceCulture);
            }
        }
        
        public static string SessionExceeded {
            get {
                return ResourceManager.GetString("SessionExceeded", resourceCulture);
            }
        }
        
        public static string SitesEnabledSettingOff {
            get {
                return ResourceManager.GetString("SitesEnabledSettingOff", resourceCulture);
            }
        }
        
        public static string SitesEnabledSettingOn {
            get {
                return ResourceManager.GetString("SitesEnabledSettingOn", resourceCulture);
            }
        }
        
        public static string StoreNotFound {
            get {
                return ResourceManager.GetString("StoreNotFound", resourceCulture);
            }
        }
        
        public static string TransactionID {
            get {
                return ResourceManager.GetString("TransactionID", resourceCulture);
            }
        }
        
        public static string UnavailableDesktop {
            get {
                return ResourceManager.GetString("UnavailableDesktop", resourceCulture);
            }
        }
        
        public static string WorkstationInMaintenance {
            get {
                return ResourceManager.GetString("WorkstationInMaintenance", resourceCulture);
            }
        }
    }
}
