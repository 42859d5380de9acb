// Stand-in for the store server's launch parameters contract, sent with a launch request.
using System.Xml.Serialization;

namespace ReceiverLaunchParametersDto
{
    public enum DisplayTypeDto
    {
        Windowed
    }

    [XmlRoot("launchparams")]
    public class ReceiverLaunchParametersDto
    {
        [XmlElement("clientname")] public string ClientName { get; set; }
        [XmlElement("clientaddress")] public string ClientAddress { get; set; }
        [XmlElement("display")] public DisplayTypeDto Display { get; set; }
        [XmlElement("deviceid")] public string DeviceId { get; set; }
        [XmlElement("showdesktopviewer")] public bool? ShowDesktopViewer { get; set; }
        [XmlElement("startifdcd")] public string StartIfdcd { get; set; }
        [XmlElement("sharefiledata")] public string ShareFileData { get; set; }
    }
}
