/*
 * Converts a resource DTO from the delivery services into the client's Resource model. It copies
 * plain fields and derives launch links, client types, subscription state, display order and a
 * flattened keyword string. The overload that takes an XML element also reads client-side settings
 * from that element's children: the record-launch link, vPrefer local-launch data, desktop and
 * start-menu placement, lease metadata and ShareFile sign-on data, several of them gated by Config
 * switches. Each private Parse or Select helper reads one part of the DTO and returns a value that
 * ToResource assigns. Order matters in ToResource: the server state must be set before the display
 * order is parsed, and the document and Bluestacks rules overwrite client types set earlier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.IO;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;
using Dazzle.Model;
using Obrotro.DeliveryServices.DazzleResources.Contract;
using Dazzle.DeliveryServicesClient;
using Dazzle.DeliveryServicesClient.DeliveryServices.Uris;
using System.Diagnostics;
using Dazzle.ResourceProvider;
using System.Xml;
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// Provides access to resource-related conversions.
    /// </summary>
    public static class ResourceDtoConverter
    {
        private static readonly string[] RecommendedKeywords = { "Recommended", "Featured" };

        /// <summary>
        /// Treats the DTO as non-V1 and passes a freshly created resource element that has no
        /// children. The XML branch of the main overload therefore runs but finds nothing, so
        /// nothing is shown on the desktop or start menu, there is no start-menu folder, and the
        /// lease fields get their empty defaults.
        /// </summary>
        public static Resource ToResource(ResourceDto dto)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<resource></resource>");
            XmlElement attribute_xml_root = doc.DocumentElement;

            return ToResource(dto, false, attribute_xml_root);
        }

        /// <summary>
        /// Converts a <paramref name="dto" /> to a <see cref="Resource" />.
        /// </summary>
        /// <param name="dto">The <see cref="ResourceDto" /> to convert from.</param>
        /// <returns>The converted <see cref="Resource"/>.</returns>
        public static Resource ToResource(ResourceDto dto, bool isV1, XmlElement e)
        {
            // Fields are set through the writeable interface, and the same object is returned as a
            // Resource at the end.
            IWriteableDeliveryServicesResource dsResource = new Resource();

            dsResource.IdWithinFarm = dto.GetId();
            dsResource.Description = dto.GetSummary();
            dsResource.FriendlyName = dto.GetTitle();

            // Keywords are read here only for the ShareFile check; ParseVPNLaunchHint and
            // ParseKeywords fetch them again from the DTO.
            List<string> keywords = dto.GetKeywords();

            // With a null element only the desktop and start-menu fields are reset, in the else
            // branch below. Record-launch, vPrefer, lease and ShareFile fields are then left
            // untouched.
            if (e != null)
            {
                // A missing recordlaunch element clears RecordLaunchUrl, while a present element
                // with empty text leaves it as it was. The Uri constructor throws on text that is
                // not an absolute URI, and nothing here catches that.
                if (Config.recordAppLaunch)
                {
                    XmlElement xml_recordlaunch_element = Utils.GetChildByTagName(e, "recordlaunch");
                    if (xml_recordlaunch_element != null)
                    {
                        string url_record_launch = xml_recordlaunch_element.InnerText;
                        if (!String.IsNullOrEmpty(url_record_launch))
                        {
                            dsResource.RecordLaunchUrl = new Uri(url_record_launch);
                        }
                    }
                    else
                    {
                        dsResource.RecordLaunchUrl = null;
                    }
                }

                if (Config.VpreferSwitch)
                {
                    PassthroughClientHelper pch = PassthroughClientHelper.GetPassthroughClientHelper();
                    bool isPassthroughClient = pch.IsPassthroughClient;

                    // vPrefer data is read when the Reg mode is configured, or when VerifyAndReg
                    // is configured and the helper reports a passthrough client; any other
                    // VpreferEnable value skips it even with the switch on.
                    if ((Config.VpreferEnable == (int)VerifyPassthroughClient.VerifyAndReg &&
                         isPassthroughClient)                                                  || //if its set to VERIFY_AND_REG and its a passthough client
                         (Config.VpreferEnable == (int)VerifyPassthroughClient.Reg))
                    {
                        XmlElement xml_vprefer_element = Utils.GetChildByTagName(e, "vprefer");
                        if (xml_vprefer_element != null)
                        {
                            // The presence of a vprefer element alone marks the resource for local
                            // launch and flags that launch as successful. AppLimit comes from an
                            // attribute, while Path, CommandLineArgument and WorkingDirectory are
                            // optional child elements left unset when missing.
                            dsResource.vPrefer = true;
                            dsResource.isLocalLaunchSuccessfull = true;
                            dsResource.appLimit = xml_vprefer_element.GetAttribute("AppLimit");
                            XmlElement xml_path = Utils.GetChildByTagName(xml_vprefer_element, "Path");
                            if (xml_path != null)
                            {
                                dsResource.path = xml_path.InnerText;
                            }
                            XmlElement xml_comm_custom_prop = Utils.GetChildByTagName(xml_vprefer_element, "CommandLineArgument");
                            if (xml_comm_custom_prop != null)
                            {
                                dsResource.commandLineArgument = xml_comm_custom_prop.InnerText;
                            }
                            XmlElement xml_working_dir = Utils.GetChildByTagName(xml_vprefer_element, "WorkingDirectory");
                            if (xml_working_dir != null)
                            {
                                dsResource.workingDirectory = xml_working_dir.InnerText;
                            }

                            Tracer.DServices.Trace("ToResource: Found Vprefer key for resorce {0}", dto.GetTitle());
                        }
                    }
                }


            // showondesktop is looked up before the clmetadata block but applied only after it.
            XmlElement xml_show_Ondesktop = Utils.GetChildByTagName(e, "showondesktop");
            XmlElement xml_clmetadata = Utils.GetChildByTagName(e, "clmetadata");
            if (xml_clmetadata != null)
            {
                XmlElement xml_resourcekey = Utils.GetChildByTagName(xml_clmetadata, "resourcekey");
                XmlElement xml_launch_preference = Utils.GetChildByTagName(xml_clmetadata, "launchpreference");
                XmlElement xml_lease_supported = Utils.GetChildByTagName(xml_clmetadata, "leasesupported");
                XmlElement xml_lease_type = Utils.GetChildByTagName(xml_clmetadata, "leasetype");
                XmlElement xml_lease_version = Utils.GetChildByTagName(xml_clmetadata, "leaseversion");

                // Missing clmetadata children become empty strings, false or 0 rather than null,
                // the same values the else branch uses when clmetadata itself is absent.
                dsResource.ResourceKey = xml_resourcekey != null ? xml_resourcekey.InnerText : string.Empty;
                dsResource.LaunchPreference = xml_launch_preference != null ? xml_launch_preference.InnerText : string.Empty;
                bool lease_supported = false;
                if(xml_lease_supported != null)
                {
                    // TryParse accepts "true" or "false" in any case; any other text leaves the
                    // flag false instead of failing the conversion.
                    bool.TryParse(xml_lease_supported.InnerText, out lease_supported);
                }
                dsResource.LeaseSupported = lease_supported;
                dsResource.LeaseType = xml_lease_type != null ? xml_lease_type.InnerText : string.Empty;
                double lease_version = 0;
                if(xml_lease_version != null)
                {
                    // Parsing uses the invariant culture, so "1.5" yields 1.5 whatever the
                    // machine's locale; text that cannot be parsed leaves the version at 0.
                    double.TryParse(xml_lease_version.InnerText, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture, out lease_version);
                }
                dsResource.LeaseVersion = lease_version;
            }
            else
            {
                dsResource.ResourceKey = string.Empty;
                dsResource.LeaseSupported = false;
                dsResource.LaunchPreference = string.Empty;
                dsResource.LeaseType = string.Empty;
                dsResource.LeaseVersion = 0;
            }

            if (xml_show_Ondesktop != null)
            {
                // Convert.ToBoolean accepts only "true" or "false", in any case and ignoring
                // surrounding spaces. Other text, such as "1" or an empty element, throws a
                // FormatException out of this method, unlike the lenient lease flag above.
                dsResource.ShowOnDesktop = Convert.ToBoolean(xml_show_Ondesktop.InnerText);
            }
            else
            {
                dsResource.ShowOnDesktop = false;
            }

            XmlElement xml_show_Onstartmenu = Utils.GetChildByTagName(e, "showonstartmenu");

            if (xml_show_Onstartmenu != null)
            {
                dsResource.ShowOnStartmenu = Convert.ToBoolean(xml_show_Onstartmenu.InnerText);
            }
            else
            {
                dsResource.ShowOnStartmenu = false;
            }

            // An absent startmenupath gives null, while an empty element gives an empty string.
            XmlElement xml_startmenupath = Utils.GetChildByTagName(e, "startmenupath");
            if (xml_startmenupath != null)
            {
                dsResource.StartmenuFolder = xml_startmenupath.InnerText;
            }
            else
            {
                dsResource.StartmenuFolder = null;
            }

            // Any exception in the ShareFile block, for example from reading a child of an absent
            // accessssodata or properties element, is logged and swallowed so that conversion
            // continues. Values assigned before the failure stay on the resource.
            try
            {
                // The keyword match ignores case using the current culture, so "sharefileui" also
                // triggers this block.
                if (keywords != null && keywords.Count > 0 && keywords.Contains("ShareFileUI", StringComparer.CurrentCultureIgnoreCase))
                {
                    XmlElement xml_sharefileaccesskey = Utils.GetChildByTagName(e, "accessssodata");
                    XmlElement xml_sharefileaccessssourl = Utils.GetChildByTagName(xml_sharefileaccesskey, "url");
                    XmlElement xml_sharefileaccessssodata = Utils.GetChildByTagName(xml_sharefileaccesskey, "ssodata");
                    dsResource.ssourl = xml_sharefileaccessssourl.InnerText;
                    dsResource.ssodata = xml_sharefileaccessssodata.InnerText;

                    //This is for file upload download 
                    //So for sharefile the webserviceabaseurl is part of the white list
                    XmlElement xml_properties = Utils.GetChildByTagName(e, "properties");
                    // Each property element whose propertyId is FilesStorageDomains replaces the
                    // download allow-list with its value children, so with several such elements
                    // the last one wins. Text, comment and other non-element nodes fail the type
                    // check and are skipped.
                    foreach (XmlNode childNode in xml_properties.ChildNodes)
                    {
                        if (childNode is XmlElement && ((XmlElement)childNode).Name == "property" &&
                            ((XmlElement)childNode).HasAttribute("propertyId") &&
                            ((XmlElement)childNode).GetAttribute("propertyId") == "FilesStorageDomains")
                        {
                            XmlElement sharefilelaunchinfo = (XmlElement)childNode;
                            dsResource.WhiteListUrlForDownload = Utils.GetChildListByTagName(sharefilelaunchinfo, "value"); // xml_launchinfo value tag
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error("Error while Reading sharefile data {0}.", ex.ToString());
            }
            }
            else
            {
                dsResource.ShowOnDesktop = false;
                dsResource.ShowOnStartmenu = false;
                dsResource.StartmenuFolder = null;
            }

            // ResourceUrl is set only when the link has a URL, and the Uri constructor throws for
            // a relative or malformed value, which stops the conversion. linkValue is kept so a
            // subscription link can be built from it below.
            LinkDto link = dto.GetLink();
            string linkValue = null;
            if (link != null)
            {
                linkValue = link.GetUrl();

                if (linkValue != null)
                {
                    dsResource.ResourceUrl = new Uri(linkValue);
                }
            }

            // Only an explicit true featured flag recommends the resource; null and false both
            // give Noop, and the mandatory rule below can replace either.
            dsResource.Recommended = dto.GetFeatured() == true ? RecommendedMode.Recommended : RecommendedMode.Noop;

            // The workflow type is computed once and used both on the resource and to derive the
            // server subscription state below.
            WorkflowTypes WorkflowTypes = ParseWorkflowKeywords(dto);
            dsResource.WorkflowTypes = WorkflowTypes;

            AddPathOrNullToPublishedCategories(dsResource, dto);

            dsResource.BaseImageUrl = SelectImageUriFor(dto);
            dsResource.IconUrl = SelectIconUriFor(dto);
            dsResource.IcaLaunchUrl = SelectIcaLaunchUriFor(dto);
            dsResource.RadeLaunchUrl = SelectRadeLaunchUriFor(dto);
            dsResource.SubscriptionUrl = SelectSubscriptionUriFor(dto);

            // Disabling subscriptions globally makes every resource take this mandatory path here,
            // and also forces its status to Subscribed further down.
            if (dto.GetMandatoryResource() == true || Config.DisableSubscription == true)

            {
                //Mandatory resources are always recommended, 
                //regardless the feature flag is set.
                //Also, this is the only way for subscription-less resources to subscribe themselves.
                dsResource.Recommended = RecommendedMode.MandatoryNoop;
                if (dsResource.SubscriptionUrl == null && linkValue != null)
                {
                    //No subscription URL. Artificially generate one by removing everything after
                    //the last slash and adding word "subscriptions".
                    string lastPart = linkValue.Split('/').LastOrDefault();
                    // For a link "a/b/c", lastPart is "c", the prefix up to the last slash is
                    // "a/b/", and the result is "a/b/subscriptions/c". A link ending in a slash,
                    // such as "a/b/", has an empty last part and becomes "a/b/subscriptions/".
                    linkValue = linkValue.Substring(0, linkValue.LastIndexOf('/') + 1) + "subscriptions/";
                    linkValue += lastPart;
                    dsResource.SubscriptionUrl = new Uri(linkValue);
                }
            }

            // The parsed client types may be replaced below, for documents and by the Bluestacks
            // rule, so those steps must stay after this one.
            dsResource.FileTypes = ParseFileTypes(dto);
            dsResource.ClientTypes = ParseClientTypes(dto, isV1);
            dsResource.RadeOfflineMode = ParseRadeOfflineMode(dto);
            dsResource.RadeLicenseType = ParseRadeLicenseType(dto);
            dsResource.VPNLaunchHint = ParseVPNLaunchHint(dto);
            dsResource.ContentAddress = dto.GetContentLocation();
            // A missing content location becomes an empty string rather than null; the APK rule
            // below may replace it again.
            if (dsResource.ContentAddress == null)
            {
                dsResource.ContentAddress = "";
            }

            dsResource.ContentSSOAddress = SelectSSOStringFor(dto);
            dsResource.ResourceType = ConvertToTypeResourceType(dto.GetResourceType());
            // Document resources get a single "content" client type, which discards the parsed
            // list, including any V1 rade reordering.
            if (dsResource.ResourceType == Dazzle.Model.ResourceType.Document)
            {
                dsResource.ClientTypes = new ClientTypes("content");
            }

            SubscriptionStatusDto? subscriptionStatusDto;
            // With subscriptions disabled, the server's reported status is ignored and every
            // resource is treated as subscribed before being combined with the workflow type.
            if (Config.DisableSubscription)
            {
                subscriptionStatusDto = SubscriptionStatusDto.Subscribed;
            }
            else
            {
                subscriptionStatusDto = dto.GetSubscriptionStatus();
            }
            ServerSubscriptionState ServerState = ServerSubscriptionStateConverter.FromDto(subscriptionStatusDto, WorkflowTypes);
            dsResource.ServerState = ServerState;
            dsResource.SubscriptionResponseReason = dto.GetSubscriptionReasonText();
            

            dsResource.ObrotroOnlinePromptMode = ParseObrotroOnlinePrompt(dto);
            // This must run after ServerState is assigned, because ParseServerSideDisplayOrder
            // reads it from the resource to decide whether any order applies.
            dsResource.ServerSideDisplayOrder = ParseServerSideDisplayOrder(dto, (Resource)dsResource);
            bool? IsEnabled = dto.GetEnabled();
            // Only an explicit false disables, and null counts as enabled. A null prompt mode
            // gives an empty string from the nullable's ToString, so such a resource is flagged
            // Disabled, while a free-trial one is not. The flag is OR-ed in, keeping other state
            // bits.
            if (IsEnabled == false)
            {
                if (dsResource.ObrotroOnlinePromptMode.ToString().ToLower() != "freetrial")
                {
                    dsResource.State = dsResource.State | Dazzle.Model.SubscriptionState.Disabled;
                }
            }
            // Any non-empty Bluestacks mode enables the APK rule. The property name match ignores
            // case, and only the first value is used. "fallback" puts android ahead of the
            // existing client types; any other mode leaves android as the only client type.
            if (!string.IsNullOrEmpty(Config.BluestacksMode))
            {
                List<PropertyDto> properties = dto.GetProperties();

                if (properties != null)
                {
                    PropertyDto apk = properties.Find(delegate (PropertyDto p) { return p.Name.Equals("APK", StringComparison.OrdinalIgnoreCase); });

                    if (apk != null && apk.Values != null && apk.Values.Count > 0)
                    {
                        string apk_name = apk.Values[0];
                        dsResource.ContentAddress = apk_name;

                        if (Config.BluestacksMode == "fallback")
                        {
                            dsResource.ClientTypes.Insert(0, "android");
                        }
                        else
                        {
                            dsResource.ClientTypes.Clear();
                            dsResource.ClientTypes.Add("android");
                        }
                    }
                }
            }
            // Built from DTO data only, so it does not reflect changes made to the resource above,
            // such as the APK content address.
            dsResource.Keywords = ParseKeywords(dto);

            dsResource.AggregatedResource = dto.GetAggregatedResource();
            dsResource.PublisherResourceId = dto.GetPublisherResourceId();
            dsResource.PublisherName = dto.GetPublisherName();

            return dsResource as Resource;

        }

        /// <summary>
        /// Flattens follow-me data, then keywords, then properties into one string in which every
        /// entry ends with a semicolon, each property value as its own Name=value entry. For
        /// keywords ["vpn","x"] and property APK with values ["p","q"], the result is
        /// "vpn;x;APK=p;APK=q;". A property with null values is skipped and one with an empty list
        /// adds nothing. Returns null, not an empty string, when nothing was appended.
        /// </summary>
        private static string ParseKeywords(ResourceDto dto)
        {
            StringBuilder keywords_buffer = new StringBuilder();

            bool is_there_something = false; // instead of checking the count

            FollowMeDataAccessDto followmedatacess = dto.GetFollowMeDataAccess();
            if (followmedatacess != null)
            {
                keywords_buffer.Append("FollowMeDataAccess=");
                keywords_buffer.Append(followmedatacess.Url.ToString());
                keywords_buffer.Append(";");
                is_there_something = true;
            }

            List<string> keywords = dto.GetKeywords();

            if (keywords != null)
            {

                foreach (string keyword in keywords)
                {
                    keywords_buffer.Append(keyword);
                    keywords_buffer.Append(';');
                    is_there_something = true;
                }
            }

            List<PropertyDto> properties = dto.GetProperties();
            if (properties != null)
            {
                foreach (var property in properties)
                {
                    if (property.Values == null)
                        continue;

                    foreach (var propertyValue in property.Values)
                    {
                        keywords_buffer.Append(property.Name);
                        keywords_buffer.Append('=');
                        keywords_buffer.Append(propertyValue);
                        keywords_buffer.Append(';');
                        is_there_something = true;
                    }
                }
            }

            if (is_there_something)
            {
                return keywords_buffer.ToString();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a marker only when the server state is subscribed and the subscription data
        /// holds a dazzle:position property with exactly one value. Zero or several values, or any
        /// missing level of the data, give null.
        /// </summary>
        private static OrderMarker ParseServerSideDisplayOrder(ResourceDto dto, Resource dsResource)
        {
            if (!ServerSubscriptionStateUtils.IsSubscribed(dsResource.ServerState))
            {
                return null;
            }

            SubscriptionPropertiesDto subscriptionDataDto = dto.GetSubscriptionData();
            if (subscriptionDataDto != null)
            {
                List<SubscriptionPropertyDto> propertiesDto = subscriptionDataDto.Properties;
                if (propertiesDto != null)
                {
                    SubscriptionPropertyDto positionDto = propertiesDto.Find(delegate (SubscriptionPropertyDto p) { return p.PropertyKey == "dazzle:position"; });
                    if (positionDto != null && positionDto.Values.Count == 1)
                    {
                        return new OrderMarker(positionDto.Values[0]);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// True when any keyword equals "vpn" ignoring case under invariant rules, so "VPN" counts
        /// but "vpn-only" does not.
        /// </summary>
        private static bool ParseVPNLaunchHint(ResourceDto dto)
        {
            List<string> keywords = dto.GetKeywords();
            if (keywords != null)
            {
                foreach (string k in keywords)
                {
                    if (k.Equals("vpn", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The license type is used only when the DTO flags it as specified; an unspecified type
        /// gives None silently. A specified value outside the four mapped members is logged as an
        /// error and also gives None.
        /// </summary>
        private static RadeLicenseType ParseRadeLicenseType(ResourceDto dto)
        {
            RadeDto rade = dto.GetRade();
            if (rade != null && rade.LicenseTypeSpecified)
            {
                switch (rade.LicenseType)
                {
                    case RadeLicenseTypeDto.Online: return RadeLicenseType.Online;
                    case RadeLicenseTypeDto.Offline: return RadeLicenseType.Offline;
                    case RadeLicenseTypeDto.OnlineStreaming: return RadeLicenseType.OnlineStreaming;
                    case RadeLicenseTypeDto.OfflineStreaming: return RadeLicenseType.OfflineStreaming;
                }
                Tracer.DServices.Error("RadeLicenseType property has an undefined value ({0}). It will be treated as {1}.", rade.LicenseType, RadeLicenseType.None);
                return RadeLicenseType.None;
            }
            else
            {
                return RadeLicenseType.None;
            }
        }

        /// <summary>
        /// Same pattern as the license type: an offline mode is honoured only when marked
        /// specified, and an unmapped specified value is logged and becomes None.
        /// </summary>
        private static RadeOfflineMode ParseRadeOfflineMode(ResourceDto dto)
        {
            RadeDto rade = dto.GetRade();
            if (rade != null && rade.OfflineModeSpecified)
            {
                switch (rade.OfflineMode)
                {
                    case RadeOfflineModeDto.None: return RadeOfflineMode.None;
                    case RadeOfflineModeDto.Immediate: return RadeOfflineMode.Immediate;
                    case RadeOfflineModeDto.Launch: return RadeOfflineMode.Launch;
                }
                Tracer.DServices.Error("RadeOfflineMode property has an undefined value ({0}). It will be treated as {1}.", rade.OfflineMode, RadeOfflineMode.None);
                return RadeOfflineMode.None;
            }
            else
            {
                return RadeOfflineMode.None;
            }
        }

        /// <summary>
        /// For V1 responses that list rade together with ica30 or rdp, rade is moved to the front,
        /// so ["ica30","rade"] becomes ["rade","ica30"]. Rade alone, or non-V1 input, keeps the
        /// server's order.
        /// </summary>
        private static ClientTypes ParseClientTypes(ResourceDto dto, bool isV1)
        {
            ClientTypes result = new ClientTypes(dto.GetClientTypes());

            if (isV1 && result.Contains("rade"))
            {
                if (result.Contains("ica30") || result.Contains("rdp"))
                {
                    result.Remove("rade");
                    result.Insert(0, "rade");
                }
            }

            return result;
        }

        /// <summary>
        /// Returns an empty list, never null, when the DTO lists no file types, converting each
        /// listed entry in order.
        /// </summary>
        private static List<FileType> ParseFileTypes(ResourceDto dto)
        {
            List<FileType> fileTypes = new List<FileType>();
            List<FileTypeDto> plays = dto.GetPlaysFileTypes();
            if (plays != null)
            {
                foreach (FileTypeDto play in plays)
                {
                    FileType converted = ConvertToFileType(play);
                    fileTypes.Add(converted);
                }
            }

            return fileTypes;
        }

        private static FileType ConvertToFileType(FileTypeDto fileTypeDto)
        {
            FileType fileType = new FileType(fileTypeDto.Name,
                                             fileTypeDto.Description,
                                             fileTypeDto.Parameters);

            // Extensions are added only when the DTO marks them as specified; otherwise none are
            // added here.
            if (fileTypeDto.FileExtensionsSpecified)
            {
                foreach (string ext in fileTypeDto.FileExtensions)
                {
                    fileType.Extensions.Add(new FileExtension(ext));
                }
            }

            return fileType;
        }

        /// <summary>
        /// Returns Interactive only when workflow is explicitly enabled and the
        /// without-client-interaction flag is not true. A disabled or null workflow flag, or an
        /// immediate workflow, gives NoneOrImmediate.
        /// </summary>
        private static WorkflowTypes ParseWorkflowKeywords(ResourceDto dto)
        {
            bool? hasWorkflow = dto.GetWorkflowEnabled();
            if (hasWorkflow == true)
            {
                bool? isImmediate = dto.GetWorkflowWithoutClientInteraction();
                if (isImmediate == true)
                {
                    return WorkflowTypes.NoneOrImmediate;
                }
                else
                {
                    return WorkflowTypes.Interactive;
                }
            }
            else
            {
                return WorkflowTypes.NoneOrImmediate;
            }
        }

        /// <summary>
        /// Trims backslashes at both ends, so "\Office\Tools\" becomes "Office\Tools", and a path
        /// made only of backslashes becomes null. Exactly one entry is added in every case, null
        /// included.
        /// </summary>
        private static void AddPathOrNullToPublishedCategories(IWriteableDeliveryServicesResource dsResource, ResourceDto dto)
        {
            var path = dto.GetPath();
            if (path != null)
            {
                path = path.Trim('\\');
            }
            if (path == "")
            {
                path = null;
            }
            dsResource.PublishedCategories.Add(path);
        }

        /// <summary>
        /// Returns null when the DTO has no image; otherwise returns whatever ImageUri.TryCreate
        /// leaves in its out parameter, without checking whether creation succeeded.
        /// </summary>
        private static ImageUri SelectImageUriFor(ResourceDto rdto)
        {
            var dto = rdto.GetImage();
            if (dto != null)
            {
                ImageUri result;
                ImageUri.TryCreate(dto.GetUrl(), out result);
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same rule as SelectImageUriFor, applied to the icon link.
        /// </summary>
        private static ImageUri SelectIconUriFor(ResourceDto rdto)
        {
            var dto = rdto.GetIcon();
            if (dto != null)
            {
                ImageUri result;
                ImageUri.TryCreate(dto.GetUrl(), out result);
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the <see cref="Uri" /> of the resource's ICA launch link.
        /// </summary>
        /// <param name="dto">The <see cref="ResourceDto" /> to retrieve the link from.</param>
        /// <returns>The <see cref="Uri" /> of the resource's ICA launch link.</returns>
        private static Uri SelectIcaLaunchUriFor(ResourceDto dto)
        {
            var texUri = dto.GetLaunchIca();
            if (texUri != null)
            {
                Uri result;
                // RelativeOrAbsolute lets relative launch links through. When TryCreate fails, the
                // out value is null, so an unparsable link gives the same result as a missing one.
                Uri.TryCreate(texUri.GetUrl(), UriKind.RelativeOrAbsolute, out result);
                return result;
            }
            return null;
        }

        /// <summary>
        /// Returns the <see cref="Uri" /> of the resource's RADE launch link.
        /// </summary>
        /// <param name="dto">The <see cref="ResourceDto" /> to retrieve the link from.</param>
        /// <returns>The <see cref="Uri" /> of the resource's RADE launch link.</returns>
        private static Uri SelectRadeLaunchUriFor(ResourceDto dto)
        {
            var texUri = dto.GetLaunchRade();
            if (texUri != null)
            {
                Uri result;
                // As for the ICA link, relative values are accepted and a failed parse yields
                // null.
                Uri.TryCreate(texUri.GetUrl(), UriKind.RelativeOrAbsolute, out result);
                return result;
            }
            return null;
        }

        /// <summary>
        /// Returns the <see cref="Uri" /> of the resource's subscribe link.
        /// </summary>
        /// <param name="dto">The <see cref="ResourceDto" /> to retrieve the link from.</param>
        /// <returns>The <see cref="Uri" /> of the resource's subscribe link.</returns>
        private static Uri SelectSubscriptionUriFor(ResourceDto dto)
        {
            var sad = dto.GetSubscriptionActions();
            if (sad != null)
            {
                Uri result;
                // A null result, from no subscription action or an unparsable URL, lets ToResource
                // build one for mandatory resources.
                Uri.TryCreate(sad.GetUrl(), UriKind.RelativeOrAbsolute, out result);
                return result;
            }
            return null;
        }

        /// <summary>
        /// Returns the resource's SSO launch link as a string.
        /// </summary>
        /// <param name="dto">The <see cref="ResourceDto" /> to retrieve the link from.</param>
        /// <returns>The resource's SSO launch link, or null if there is none.</returns>
        private static string SelectSSOStringFor(ResourceDto dto)
        {
            try
            {
                // If TryCreate fails, result is null and ToString throws. The empty catch turns
                // that, and any other failure while reading the ticket, into a null return.
                var ssodata = dto.GetAccessOneTimeTicket();
                if (ssodata != null)
                {
                    Uri result;
                    Uri.TryCreate(ssodata.GetUrl(), UriKind.RelativeOrAbsolute, out result);
                    return result.ToString();
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Converts string containing information about resource type to employ specific function of DDC.
        /// </summary>
        /// <param name="type">string representing indicated resource type</param>
        /// <returns>Instance of Dazzle.Model.ResourceType being enumeration type</returns>
        public static Dazzle.Model.ResourceType ConvertToTypeResourceType(string type)
        {
            // Matches are exact and case-sensitive; anything else, null included, is logged and
            // mapped to Unknown.
            switch (type)
            {
                case "Obrotro.MPS.Application":
                    return Dazzle.Model.ResourceType.Application;
                case "Obrotro.MPS.Desktop":
                    return Dazzle.Model.ResourceType.Desktop;
                case "Obrotro.MPS.Document":
                    return Dazzle.Model.ResourceType.Document;
                default:
                    Tracer.DServices.Error("Resource Type property has an undefined value ({0}). It will be treated as {1}.", type, Dazzle.Model.ResourceType.Unknown);
                    return Dazzle.Model.ResourceType.Unknown;
            }
        }


        /// <summary>
        /// The name match here is exact and case-sensitive, unlike the APK lookup. Returns null
        /// when there are no properties or no such property, which ToResource then treats as not
        /// free-trial.
        /// </summary>
        private static ObrotroOnlinePromptMode? ParseObrotroOnlinePrompt(ResourceDto dto)
        {
            List<PropertyDto> properties = dto.GetProperties();

            if (properties != null)
            {
                PropertyDto coProp = properties.Find(delegate (PropertyDto p) { return p.Name == "ObrotroOnlinePromptMode"; });
                if (coProp != null)
                {
                    return ObrotroOnlinePromptModeParser.ParseFromDescriptionFieldProperty(coProp.Values, Tracer.DServices);
                }
            }

            return null;
        }
    }
}
