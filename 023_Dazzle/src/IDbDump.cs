using System.Xml;

namespace Dazzle
{
    /// <summary>
    /// An object that writes its state into the XML state dump.
    /// </summary>
    public interface IDbDump
    {
        /// <summary>
        /// Appends an element for this object under parent and fills it.
        /// </summary>
        void DbDumpChild(XmlElement parent, string options);

        /// <summary>
        /// Fills the element that stands for this object.
        /// </summary>
        void DbDumpSelf(XmlElement self, string options);
    }
}
