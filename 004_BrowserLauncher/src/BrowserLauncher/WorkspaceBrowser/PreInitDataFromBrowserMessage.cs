/*
 * PolicyMetaData describes one policy as a type, a name and a default value.
 * PreInitDataFromBrowserMessage returns a list of them under the key appConfigPolicyInfo, although
 * the C# property is named AppConfigPolicyNames.
 */
using Newtonsoft.Json;
namespace BrowserLauncher.WorkspaceBrowser
{
    public class PolicyMetaData
    {
        public PolicyMetaData()
        {
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "policyType")]
        public PolicyDataType PolicyType
        {
            get; set;
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "policyName")]
        public string PolicyName
        {
            get; set;
        }

        /// <summary>
        /// Typed as object, so Json.NET reads a JSON primitive as a boxed value such as long,
        /// double, string or bool, and reads an object or array as a JObject or JArray.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "defaultValue")]
        public object DefaultValue
        {
            get; set;
        }
    }

    // A PreInitDataFromBrowserMessage contains information about policies supported by the browser
    public class PreInitDataFromBrowserMessage : BrowserMessage
    {
        public PreInitDataFromBrowserMessage() : base(BrowserMessageId.PreInitDataFromBrowser)
        {
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "appConfigPolicyInfo")]
        public System.Collections.Generic.List<PolicyMetaData> AppConfigPolicyNames
        {
            get; set;
        }
    }
}
