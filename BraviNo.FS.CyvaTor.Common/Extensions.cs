using System.Xml;

namespace BraviNo.FS.CyvaTor.Common
{
    public static class Extensions
    {
        /// <summary>The first node matching xpath, or null.</summary>
        public static XmlNode SelectNode(this XmlNode doc, string xpath)
        {
            return doc.SelectSingleNode(xpath);
        }
    }
}
