using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Dazzle.BaseClassLibrary.Xml.Serialization
{
    /// <summary>
    /// XmlSerializer to and from the byte and string forms the store requests and responses use.
    /// </summary>
    public static class XmlSerializerEx
    {
        public static string Serialize(object value, Encoding encoding)
        {
            using (var stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = encoding }))
                {
                    new XmlSerializer(value.GetType()).Serialize(writer, value);
                }
                return encoding.GetString(stream.ToArray()).TrimStart('\uFEFF');
            }
        }

        public static T Deserialize<T>(byte[] content)
        {
            using (var stream = new MemoryStream(content))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        /// <summary>
        /// As Deserialize, skipping comments, whitespace and any DTD in the document.
        /// </summary>
        public static T DeserializeEx<T>(byte[] content)
        {
            var settings = new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true, DtdProcessing = DtdProcessing.Ignore };
            using (var stream = new MemoryStream(content))
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
