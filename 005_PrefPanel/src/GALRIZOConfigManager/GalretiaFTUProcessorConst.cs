namespace GALRIZOConfigManager
{
    using System;

    public class GalretiaFTUProcessorConst
    {
        // Feilds in the querystring of the URL provided
        public static string ACTION_NET_VERSION = "netversion";
        public static string ACTION_MODEL = "model";
        public static string ACTION_CLOUD_STORE = "cloud";
        public static string ACTION_ON_PREM_STORE = "on_prem";
        public static string ACTION_SOURCE_OF_LAUNCH = "source_of_launch";
        public static string ACTION_LOCATION = "location";

        // Values for the fields in the querystring
        public static string TRUE = "true";
        public static string FALSE = "false";
        /// <summary>
        /// This is the value sent when a querystring field has no value.
        /// </summary>
        public static string EMPTY = "";

        public static string APP_NAME = "galrizo_win";
        public const string PROPERTIES_APP_VERSION = "app_version";
        public const string PROPERTIES_STORE_ID = "store_id";
        public const string PROPERTIES_STORE_URL = "store_url";
        public const string PROPERTIES_STORE_USERNAME = "store_username";

        // Max lenght of the any string to be passed to CPP library
        public static int MAX_LENGTH = 2048;

        // Argument constatnts for the GalretiaFTUProcessor
        public static string GalretiaBootstrapConfigStoreByEmail = "GalretiaBootstrapConfigStoreByEmailForCSharp"; // Named differently for avoid conflict in overloaded method extern "C"
        public static string GalretiaBootstrapConfigStoreByStore = "GalretiaBootstrapConfigStoreByStore";
        public static string GalretiaGetStoreURL = "GalretiaGetStoreURL";

        // Feature flag
        public const string CNFGMGR_FEATURE_FLAG_NAME = "configManagerEnabled";
        //Result type
        public enum StatusTypes
        {
            /// <summary>
            /// Zero means success, and every other value names a distinct failure or discovery
            /// outcome.
            /// </summary>
            CNFGMGR_STATUS_SUCCESS = 0,

            CNFGMGR_STATUS_FAILURE = 1,

            CNFGMGR_STATUS_NOT_SUPPORTED = 2,           //This lib doesn't support the configuration type

            CNFGMGR_STATUS_FETCH_CONFIG_FAILED = 3,     //Failed to download and persist config from config store

            CNFGMGR_STATUS_URL_EXT_FAILED = 4,          //failed to extract url from email 

            CNFGMGR_STATUS_DISCOVERY_FAILED = 5,        //Failed to do an email based discovery

            CNFGMGR_STATUS_EMAIL_PERSIST_FAILED = 6,      //Failed to do persist email address

            CNFGMGR_STATUS_STORE_PERSIST_FAILED = 7,    // Failed to persist store id
            
            CNFGMGR_STATUS_FEATURE_DISABLED = 8,       //Feature flag disabled.

            CNFGMGR_STATUS_BOOTSTRAP_PERSIST_FAILED = 9,    //Failed to persist bootstrap config id. 

            CNFGMGR_STATUS_NO_CONFIG_STORE = 10,        //No Configuration store found.
            
            /// <summary>
            /// Values 10 to 12 report how many configuration stores discovery found, so the caller
            /// can branch on none, one or several.
            /// </summary>
            CNFGMGR_STATUS_CONFIG_STORE_FOUND = 11,     //Single configuration store found.

            CNFGMGR_STATUS_MULTI_CONFIG_STORE_FOUND = 12,     // Multiple configuration store found.

            /// <summary>
            /// Value 13 is skipped, so the numbering has a gap between 12 and 14; these numbers are
            /// compared with results from the native library, so keep each value as it is.
            /// </summary>
            CNFGMGR_STATUS_FAILED_TO_GET_PUBLIC_KEY = 14,     // Failed to get public key from Settings cache

            CNFGMGR_STATUS_FAILED_TO_VALIDATE_SIGNATURE = 15,     // Signature validation failed

            CNFGMGR_STATUS_INVALID_JSON_HEADER = 16,     //Invalid /missing json header while parsing GalretiaBootStrapResult and pairingResult                

            CNFGMGR_STATUS_INVALID_SIGNATURE_ALGORITHM = 17,     //Invalid signature algorithm.

            CNFGMGR_STATUS_NO_SIGNATURE_IN_PAYLOAD = 18,     //No signature found in the payload.
        }

        // Mutex
        public const string TOKENFILE_PROTECTOR_MUTEX = "GalretiaTokenFileProtectorMutex";

        /**
         * GALRIZO program locations 
         */
        public const string GALRIZORegistryLocationX64 = "Software\\Wow6432Node\\Obrotro\\Install\\ICA Client";
        /// <summary>
        /// This is the 32-bit registry path. The X64 constant above is the same path under
        /// Wow6432Node, which is where a 32-bit install is registered on 64-bit Windows.
        /// </summary>
        public const string GALRIZORegistryLocationX86 = "Software\\Obrotro\\Install\\ICA Client";
        public const string GALRIZOLaunchLocation = "InstallFolder";

        /**
         * CPP library locations
         */
        public const string FTUCppRestLibName = "cpprest143_2_10.dll";
        public const string FTUSslSdkLibName = "sslsdk_b.dll";
        public const string FTUSettingsLibName = "SettingsInterface.dll";
        public const string FTUProcessorLibName = "ConfigManagerInterface.dll";
        /// <summary>
        /// These paths are relative to the install folder read from the registry. The plain names
        /// above carry no folder prefix.
        /// </summary>
        public const string FTUProcessorLibNameInReceiver = "Receiver\\ConfigManagerInterface.dll";
        public const string FTUCppRestLibNameInReceiver = "Receiver\\cpprest143_2_10.dll";
        public const string FTUSettingsLibNameInReceiver = "Receiver\\SettingsInterface.dll";
    }
}
