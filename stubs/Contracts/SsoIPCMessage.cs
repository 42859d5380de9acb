// Stand-in for the workspace client SDK's SSO IPC message, which the self-service program sends over its pipe.
using System.IO;
using System.Xml.Serialization;

namespace Obrotro.Workspace.Client.SDK
{
    /// <summary>
    /// A reply on the SSO pipe: its type, the secondary token, or an error.
    /// </summary>
    public class SsoIPCMessage
    {
        public string Type { get; set; }
        public string SecondaryToken { get; set; }
        public string ErrorMessage { get; set; }
        public int ErrorCode { get; set; }

        /// <summary>
        /// The message as XML, the form written to the pipe.
        /// </summary>
        public string ToXml()
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(SsoIPCMessage)).Serialize(writer, this);
                return writer.ToString();
            }
        }
    }
}
