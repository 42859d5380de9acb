namespace Dazzle.AppMonitor.WpfUi.Web
{
    using Dazzle.AppMonitor.Control;
    using Dazzle.BaseClassLibrary;
    using Dazzle.Logger;
    using Dazzle.Model;
    using Dazzle.ResourceProvider;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Windows;

    /// <summary>
    /// The script host.
    /// </summary>
    public class ScriptHostHelper
    {
        /// <summary>
        /// Checks if web ui provides support for SetWebUISettings
        /// </summary>
        public static bool isWebUISettingsSupported(string jsonCapabilities)
        {
            // Plain substring checks on the raw JSON: both words must appear anywhere, as keys or
            // as values.
            if (jsonCapabilities.Contains("accountSwitch")
                     && jsonCapabilities.Contains("accounts"))
            {
                return true;
            }
            return false;
        }

        public static bool isNewLogOffFlowSupported(string jsonCapabilities)
        {
            if (jsonCapabilities.Contains("ctxs_async_requestLogoff"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets value associated to the key
        /// </summary>
        /// <param name="binaryInfo">
        /// Array of key/string pairs
        /// </param>
        /// <param name="key">
        /// key present in infoStart
        /// </param>
        public static string getInfo(System.Collections.Generic.List<string> binaryInfo, string key, string defaultValue = "")
        {
            // Matches "key=" at the start of an entry, so "ab" does not match "abc=1". The first
            // match wins and its value is trimmed, e.g. "ver= 2 " gives "2".
            key = key + "=";
            for (int i = 0; i < binaryInfo.Count; i++)
            {
                if (binaryInfo[i].StartsWith(key))
                {
                    return binaryInfo[i].Substring(key.Length).Trim();
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Get the DataURL from the given file.
        /// </summary>
        /// <param name="file">
        /// The file.
        /// </param>
        /// <returns>
        /// The DataURL <see cref="string"/>.
        /// </returns>
        private static string GetDataURL(string file)
        {
            byte[] imageBytes = File.ReadAllBytes(file);
            string base64ImageRepresentation = Convert.ToBase64String(imageBytes);
            return ("data:image/png;base64," + base64ImageRepresentation).ToString();
        }

        /// <summary>
        /// Converts the given file ID to proper name.
        /// </summary>
        /// <param name="id">
        /// The ID.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string ToStashedFileName(string id, string ext)
        {
            // the background will stash the file as the hash plus ext, we need to make this match it on this side
            id = Utils.BigHash(id) + ext;

            // Must name the file the same way as IsFileCached and GetDataURLbyId: BigHash of the
            // id plus the extension, under the img folder.
            return Path.Combine(Path.Combine(Config.WebStoreDirectory, "img"), id);
        }

        /// <summary>
        /// The to resource.
        /// </summary>
        /// <param name="web">
        /// The web.
        /// </param>
        /// <param name="rid">
        /// The rid.
        /// </param>
        /// <returns>
        /// The <see cref="Resource"/>.
        /// </returns>
        public static IResource ToResource(WebControl web, string rid, CurrentStoreInfo info = null)
        {
            // An RID without "@@" is made fully qualified by prefixing a provider ID: the one from
            // info when given, otherwise the web control's.
            if (rid.IndexOf("@@") == -1)
            {
                if (info != null)
                {
                    rid = info.Provider.ID + "@@" + rid;
                }
                else
                {
                    rid = web.Provider.ID + "@@" + rid;
                }
            }

            // this ID is defined by the provier
            IResource r = Controller.State.Resources.FirstOrDefault(res => res.RID == rid);

            Tracer.Web.Trace("ToResource: App is clicked with RID: {0}", rid);

            // Bug 95699-Its a case during warm start. If any store refresh is already running.It will start another Store refresh if user clicks on app other than first application in list or favorites.
            // This is done to avoid Storerefresh while warm start. rid -1 indicates its a case of warm start
            if (r != null && !string.IsNullOrEmpty(r.LaunchCommandLine))
            {
                return r;
            }

            // doh! This is highly unlikely to be the exact case we want :( extension to fix!
            string providerID = ResourceUtils.ProviderIdFromRID(rid);            

            // we have to synchronouslly refresh the provider!
            IProvider provider = Controller.State.Providers.FirstOrDefault(p => p.ID == providerID);
            // An RID whose provider is not known returns null and no refresh is made.
            if (provider == null)
            {
                return null;
            }

            // we are going to refresh with the provider!
            Controller.RefreshInCurrentThread(RefreshMode.FullRefreshWithUI, true, null, new[] { provider }, UserIntent.NoAction);

            r = Controller.State.Resources.FirstOrDefault(res => res.RID == rid);

            return r;
        }

        /// <summary>
        /// Determines whether the given id is an existing file.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool IsFileCached(string id, string ext)
        {
            // the background will stash the file as the hash plus ext, we need to make this match it on this side
            string filename = Utils.BigHash(id) + ext;

            return File.Exists(Path.Combine(Config.WebStoreDirectory, "img", filename));
        }

        /// <summary>
        /// The get data urlb yid.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <returns>
        /// The get data urlb yid <see cref="string"/>.
        /// </returns>
        public static string GetDataURLbyId(string id, string ext)
        {
            try
            {
                // the background will stash the file as the hash plus ext, we need to make this match it on this side
                string filename = Utils.BigHash(id) + ext;

                return GetDataURL(Path.Combine(Config.WebStoreDirectory, "img", filename));
            }
            catch (Exception e)
            {
                Tracer.Web.Error("Error occur inside ToImageSchemeFileName " + e.ToString());
                // Any read failure, such as a missing image, yields an empty string instead of
                // throwing.
                return string.Empty;
            }
        }

        /// <summary>
        /// Modifies header for Ajax Request
        /// </summary>
        /// <param name="packedHeaders">
        /// Packed Headers
        /// </param>
        /// <param name="requestUri">
        /// Request URI
        /// </param>
        /// <param name="data">
        /// REquest Data
        /// </param>
        /// <param name="isBackgroundRequest">
        /// is a background ajax request.
        /// </param>
        /// <returns>
        /// Unpacked Headers
        /// </returns>
        public static Dictionary<string,string> ModifyHeaders(string packedHeaders, Uri requestUri, string data, ref bool isBackgroundRequest)
        {
            Dictionary<string ,string> modifiedHeaders = new Dictionary<string, string>();
            //galrizo#29728
            // GALRIZO-13389
            bool isUsingHTTPS = requestUri.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase);
            modifiedHeaders.Add("X-Obrotro-IsUsingHTTPS", isUsingHTTPS ? "Yes" : "No");

            // On Windows Server the app-protection header is never added.
            if (!ConfigUtils.IsWindowsServer())
            {
                modifiedHeaders.Add(Config.AppProtectionHeader, bool.TrueString);
            }

            bool isAcceptAvailable = false;
            string contentType = null;
            bool isCookieAvailable = false;
            string clientNetBiosName = Dns.GetHostName();

            if (packedHeaders != null)
            {
                string[] lines = packedHeaders.Split('\n');
                foreach (string curLine in lines)
                {
                    int idx = curLine.IndexOf(':');
                    if (idx < 0)
                    {
                        continue;
                    }

                    string key = curLine.Substring(0, idx);
                    string value = curLine.Substring(idx + 1);

                    // These headers are dropped from the page's list: the CSRF token is injected
                    // elsewhere, and the HTTPS flag was already set above from the real request
                    // scheme.
                    if (key.Equals("Csrf-Token",System.StringComparison.OrdinalIgnoreCase)
                        || key.Equals("X-Obrotro-IsUsingHTTPS",System.StringComparison.OrdinalIgnoreCase))
                    {
                        // crsf token get injected by the WebControl logic.
                        continue;
                    }

                    else if ( key.Equals("Obrotro-Ignore-Auth-Challenge", System.StringComparison.OrdinalIgnoreCase))
                    {
                        isBackgroundRequest = true;
                    }

                    if (key.Equals("Accept", System.StringComparison.OrdinalIgnoreCase))
                    {
                        isAcceptAvailable = true;
                    }

                    if (key.Equals("content-type", StringComparison.InvariantCultureIgnoreCase))
                    {
                        contentType = value;
                    }

                    if (key.Equals("Cookie", System.StringComparison.OrdinalIgnoreCase))
                    {
                        isCookieAvailable = true;
                        //Handle Code injection for Cookie values:
                        value = GetCookieValue(clientNetBiosName, value);
                        Tracer.Web.Trace("ScriptHost: Ajax2: Cookie with client NetBios name = {0}", clientNetBiosName);
                    }

                    // The first occurrence of a header wins. Keys are compared case-sensitively,
                    // so a page-sent "accept" is still stored alongside the default "Accept" if
                    // the two differ in case.
                    if (!modifiedHeaders.ContainsKey(key))
                    {
                        modifiedHeaders.Add(key, value);
                    }
                }
            }

            if (!isAcceptAvailable)
            {
                // Bug 123030: Dashbord Keep on loading
                // This is to resolve double mime issue.
                modifiedHeaders.Add(
                    "Accept",
                    "application/json,text/javascript,*/*; q=0.01");
            }

            // Form data sent with no content type gets the URL-encoded form type, which the store
            // server needs.
            if (!(string.IsNullOrEmpty(data)) && string.IsNullOrEmpty(contentType))
            {
                // the AM requires the UrlEncoded as the content type to process form data; 
                modifiedHeaders.Add(
                    "Content-Type",
                    "application/x-www-form-urlencoded; charset=UTF-8");
            }

            // Every request carries a device-id cookie: it is added when missing, and rewritten by
            // GetCookieValue when present.
            if (!isCookieAvailable)
            {
                string newCookie = "CtxsDeviceId=" + clientNetBiosName;
                Tracer.Web.Trace("ScriptHost: Ajax2: Set request cookie: {0}.", newCookie);
                modifiedHeaders.Add("Cookie", newCookie);
            }   

            return modifiedHeaders;
        }

        /// <summary>
        /// Injects machine name in Cookie value
        /// </summary>
        /// <param name="hostName">
        /// Machine Name</param>
        /// <param name="cookieValue">
        /// Cookie Value to be returned to SAML auth</param>        
        /// <returns>
        /// Cookie value carrying the device id of the machine</returns>
        public static string GetCookieValue(string hostName, string cookieValue)
        {           
            // A blank host name returns an empty cookie, which drops any cookies that were passed
            // in.
            if (string.IsNullOrWhiteSpace(hostName))
            {
                return string.Empty;
            }
            
            // Only the first CtxsDeviceId entry is replaced, and its leading space is lost.
            // Example: "a=1; CtxsDeviceId=x" with host "PC1" gives "a=1;CtxsDeviceId=PC1".
            if (cookieValue != null && cookieValue.Contains("CtxsDeviceId"))
            {
                var cookies = cookieValue.Split(';');
                for (int i = 0; i < cookies.Length; i++)
                {
                    if (cookies[i].Contains("CtxsDeviceId"))
                    {
                        cookies[i] = "CtxsDeviceId=" + hostName;
                        cookieValue = string.Join(";", cookies);
                        break;
                    }
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(cookieValue))
                {
                    cookieValue = "CtxsDeviceId=" + hostName;
                }
                else
                {
                    cookieValue = cookieValue + "; CtxsDeviceId=" + hostName;
                }
            }
            return cookieValue;
        }

        /// <summary>
        /// Checks if migration onboarding screen is to be shown, when an attempt to load the UWP store is made
        /// </summary>
        /// <param name="web">
        /// WebControl</param>        
        /// <returns>
        /// bool</returns>
        public static bool IsMigrationOnboardingScreenRequired(WebControl web)
        {
            try
            {
                if (Config.AccountMigrationEnabled)
                {
                    return web.WpfAppPickerWindow.webModulesController.AccountConfig.GetAccountMigrationInstance().IsMigrationOnboardingScreenRequired(
                        Controller.State.CurrentProvider, Controller.State.Providers);
                }
            }
            catch (Exception ex)
            {
                // Any failure while looking up migration state is logged and treated as no
                // onboarding screen.
                Tracer.Web.Error("Exception in IsMigrationOnboardingScreenRequired - " + ex.Message);
            }

            return false;
        }
    }
}
