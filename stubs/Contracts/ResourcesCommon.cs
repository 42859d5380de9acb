// Stand-in for the store server's common resources contract: the resource, launch and session data transfer objects.
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Obrotro.DeliveryServices.DazzleResources.Contract;

namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects
{
    public enum EnumerationResultTypeDto
    {
        Full,
        Partial
    }

    public enum SubscriptionStatusDto
    {
        Subscribed,
        Unsubscribed
    }

    public enum RadeLicenseTypeDto
    {
        Online,
        Offline,
        OnlineStreaming,
        OfflineStreaming
    }

    public enum RadeOfflineModeDto
    {
        None,
        Immediate,
        Launch
    }

    /// <summary>
    /// A resource enumeration: the root holds nothing but resource elements.
    /// </summary>
    [XmlRoot("resources")]
    public class ResourcesDto
    {
        [XmlAttribute("result")]
        public EnumerationResultTypeDto Result { get; set; }

        [XmlIgnore]
        public bool ResultSpecified { get; set; }

        [XmlElement("resource")]
        public List<ResourceDto> Resources { get; set; }

        public EnumerationResultTypeDto? GetEnumerationResultType() => ResultSpecified ? Result : (EnumerationResultTypeDto?)null;
    }

    /// <summary>
    /// One published resource. Child elements the client reads from the XML itself (title aside) are kept in <see cref="OtherElements"/>.
    /// </summary>
    [XmlRoot("resource")]
    public class ResourceDto
    {
        [XmlElement("id")] public string Id { get; set; }
        [XmlElement("title")] public string Title { get; set; }
        [XmlElement("summary")] public string Summary { get; set; }
        [XmlElement("type")] public string Type { get; set; }
        [XmlElement("path")] public string Path { get; set; }
        [XmlElement("publisherresourceid")] public string PublisherResourceId { get; set; }
        [XmlElement("publishername")] public string PublisherName { get; set; }
        [XmlElement("contentlocation")] public string ContentLocation { get; set; }
        [XmlArray("keywords"), XmlArrayItem("keyword")] public List<string> Keywords { get; set; }
        [XmlArray("clienttypes"), XmlArrayItem("clienttype")] public List<string> ClientTypes { get; set; }
        [XmlElement("featured")] public bool? Featured { get; set; }
        [XmlElement("mandatory")] public bool? Mandatory { get; set; }
        [XmlElement("enabled")] public bool? Enabled { get; set; }
        [XmlElement("aggregated")] public bool? Aggregated { get; set; }
        [XmlElement("workflowenabled")] public bool? WorkflowEnabled { get; set; }
        [XmlElement("workflowwithoutclientinteraction")] public bool? WorkflowWithoutClientInteraction { get; set; }
        [XmlElement("subscriptionstatus")] public SubscriptionStatusDto? SubscriptionStatus { get; set; }
        [XmlElement("subscriptionreason")] public string SubscriptionReason { get; set; }
        [XmlElement("subscriptiondata")] public SubscriptionPropertiesDto SubscriptionData { get; set; }
        [XmlElement("link")] public LinkDto Link { get; set; }
        [XmlElement("image")] public LinkDto Image { get; set; }
        [XmlElement("icon")] public LinkDto Icon { get; set; }
        [XmlElement("launchica")] public LinkDto LaunchIca { get; set; }
        [XmlElement("launchrade")] public LinkDto LaunchRade { get; set; }
        [XmlElement("subscription")] public LinkDto SubscriptionActions { get; set; }
        [XmlElement("onetimeticket")] public LinkDto AccessOneTimeTicket { get; set; }
        [XmlElement("rade")] public RadeDto Rade { get; set; }
        [XmlElement("followmedataaccess")] public FollowMeDataAccessDto FollowMeDataAccess { get; set; }
        [XmlArray("filetypes"), XmlArrayItem("filetype")] public List<FileTypeDto> PlaysFileTypes { get; set; }
        [XmlArray("properties"), XmlArrayItem("property")] public List<PropertyDto> Properties { get; set; }
        [XmlAnyElement] public XmlElement[] OtherElements { get; set; }

        public string GetId() => Id;
        public string GetTitle() => Title;
        public string GetSummary() => Summary;
        public string GetResourceType() => Type;
        public string GetPath() => Path;
        public string GetPublisherResourceId() => PublisherResourceId;
        public string GetPublisherName() => PublisherName;
        public string GetContentLocation() => ContentLocation;
        public List<string> GetKeywords() => Keywords;
        public IEnumerable<string> GetClientTypes() => ClientTypes;
        public bool? GetFeatured() => Featured;
        public bool? GetMandatoryResource() => Mandatory;
        public bool? GetEnabled() => Enabled;
        public bool? GetAggregatedResource() => Aggregated;
        public bool? GetWorkflowEnabled() => WorkflowEnabled;
        public bool? GetWorkflowWithoutClientInteraction() => WorkflowWithoutClientInteraction;
        public SubscriptionStatusDto? GetSubscriptionStatus() => SubscriptionStatus;
        public string GetSubscriptionReasonText() => SubscriptionReason;
        public SubscriptionPropertiesDto GetSubscriptionData() => SubscriptionData;
        public LinkDto GetLink() => Link;
        public LinkDto GetImage() => Image;
        public LinkDto GetIcon() => Icon;
        public LinkDto GetLaunchIca() => LaunchIca;
        public LinkDto GetLaunchRade() => LaunchRade;
        public LinkDto GetSubscriptionActions() => SubscriptionActions;
        public LinkDto GetAccessOneTimeTicket() => AccessOneTimeTicket;
        public RadeDto GetRade() => Rade;
        public FollowMeDataAccessDto GetFollowMeDataAccess() => FollowMeDataAccess;
        public List<FileTypeDto> GetPlaysFileTypes() => PlaysFileTypes;
        public List<PropertyDto> GetProperties() => Properties;
    }

    public class LinkDto
    {
        [XmlAttribute("href")]
        public string Url { get; set; }

        public string GetUrl() => Url;
    }

    public class PropertyDto
    {
        [XmlAttribute("propertyId")]
        public string Name { get; set; }

        [XmlElement("value")]
        public List<string> Values { get; set; }
    }

    public class FileTypeDto
    {
        [XmlAttribute("name")] public string Name { get; set; }
        [XmlAttribute("description")] public string Description { get; set; }
        [XmlAttribute("parameters")] public string Parameters { get; set; }
        [XmlElement("extension")] public List<string> FileExtensions { get; set; }

        [XmlIgnore]
        public bool FileExtensionsSpecified => FileExtensions != null && FileExtensions.Count > 0;
    }

    public class FollowMeDataAccessDto
    {
        [XmlAttribute("url")]
        public string Url { get; set; }
    }

    public class RadeDto
    {
        [XmlAttribute("licensetype")] public RadeLicenseTypeDto LicenseType { get; set; }
        [XmlIgnore] public bool LicenseTypeSpecified { get; set; }
        [XmlAttribute("offlinemode")] public RadeOfflineModeDto OfflineMode { get; set; }
        [XmlIgnore] public bool OfflineModeSpecified { get; set; }
    }

    /// <summary>
    /// The answer to a launch request: a launch file, a request to retry later, or an error.
    /// </summary>
    [XmlRoot("launchresult")]
    public class LaunchResultDto
    {
        public enum LaunchStatus
        {
            OK,
            Retry,
            Failed
        }

        [XmlAttribute("status")]
        public LaunchStatus Status { get; set; }

        [XmlElement("detail")]
        public Detail ResultDetail { get; set; }

        public class Detail
        {
            [XmlElement("ica")] public string Ica { get; set; }
            [XmlElement("rade")] public string Rade { get; set; }
            [XmlElement("retry")] public RetryDetail Retry { get; set; }
            [XmlElement("error")] public ErrorDetail Error { get; set; }
        }

        public class RetryDetail
        {
            /// <summary>Seconds to wait before asking again at <see cref="Url"/>.</summary>
            [XmlAttribute("after")] public int After { get; set; }
            [XmlAttribute("url")] public string Url { get; set; }
            [XmlAttribute("reason")] public string Reason { get; set; }
        }

        public class ErrorDetail
        {
            [XmlAttribute("id")] public string Id { get; set; }
        }
    }
}

namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionParameters
{
    [XmlRoot("sessionparams")]
    public class SessionParametersDto
    {
    }
}

namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionState
{
    /// <summary>
    /// One of the user's sessions; a list of them is sent as XmlSerializer's List&lt;SessionDto&gt;.
    /// </summary>
    [XmlType("session")]
    public class SessionDto
    {
        [XmlAttribute("id")] public string Id { get; set; }
        [XmlElement("initialapp")] public string InitialApp { get; set; }
        [XmlElement("initialappresourceid")] public string InitialAppResourceId { get; set; }
        [XmlElement("launchica")] public LinkDto LaunchIca { get; set; }
    }
}
