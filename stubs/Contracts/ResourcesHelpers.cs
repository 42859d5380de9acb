// Stand-in for the store server's resources helpers: reading contract objects from XML.
using System.IO;
using System.Xml.Serialization;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;

namespace Obrotro.DeliveryServices.ResourcesHelpers
{
    /// <summary>
    /// Reads a <typeparamref name="T"/> from its XML.
    /// </summary>
    public static class XmlParser<T>
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(T));

        public static T Parse(Stream stream)
        {
            return (T)Serializer.Deserialize(stream);
        }
    }

    public static class ResourcesParser
    {
        public static ResourcesDto ParseResources(Stream stream)
        {
            return XmlParser<ResourcesDto>.Parse(stream);
        }
    }
}
