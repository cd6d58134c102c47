using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace BraviNo.CS.CyvaTor.Display
{
    public static class SchemaCop
    {
        /// <summary>Validates xml against the schema xsd; problems of either go to their handler, then completed runs.</summary>
        public static void validate(Stream xsd, Stream xml, ValidationEventHandler schemaHandler, ValidationEventHandler xmlHandler, Action completed)
        {
            var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            settings.Schemas.Add(XmlSchema.Read(xsd, schemaHandler));
            settings.ValidationEventHandler += xmlHandler;
            using (var reader = XmlReader.Create(xml, settings))
                while (reader.Read()) { }
            completed();
        }
    }
}
