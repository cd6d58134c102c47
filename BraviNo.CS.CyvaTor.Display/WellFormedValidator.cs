/*
 * Reports whether XML text parses. Loading it into an XmlDocument without a resolver gives true
 * with an empty message, and any exception gives false with that exception's message.
 */
using System;
using System.Xml;
using BraviNo.CS.CyvaTor.Common;

namespace BraviNo.CS.CyvaTor.Display
{
    public class WellFormedValidator : IXmlValidator
    {
        public Pair<bool, string> Validate(string xml)
        {
            try
            {
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);                        
                return new Pair<bool, string>(true, "");
            }
            catch (Exception ex)
            {
                return new Pair<bool, string>(false, ex.Message);
            }
        }
    }
}
