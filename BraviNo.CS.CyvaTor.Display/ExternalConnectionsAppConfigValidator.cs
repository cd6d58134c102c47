/*
 * Checks that the resources named in an application config can be reached. It parses the XML and
 * opens each database connection string. It constructs a MessageQueue for each app setting that
 * looks like a queue path, and it checks that app settings starting with a drive root or a UNC
 * prefix name existing directories. Validate runs all three checks into one shared message buffer
 * and fails if any of them fails. The parsed document is kept in a field, so it must be loaded
 * before the checks read it.
 */
using System.Messaging;
using System;
using System.Data.Common;
using System.IO;      
using System.Linq;
using System.Text;
using System.Xml;
using BraviNo.CS.CyvaTor.Common;

namespace BraviNo.CS.CyvaTor.Display
{
    public class ExternalConnectionsAppConfigValidator : IXmlValidator
    {
        private XmlDocument doc;

        private string appSettingsValuesXp = "//appSettings/add/@value";

        public Pair<bool, string> Validate(string xml)
        {
            doc = new XmlDocument();
            // With no resolver, external resources referenced by the XML are not fetched while
            // loading.
            doc.XmlResolver = null;

            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException ex)
            {
                // Malformed XML returns here, before any of the three checks runs.
                return new Pair<bool, string>(false, "\nERR0R:" + ex.Message);
            }
            StringBuilder msgs = new StringBuilder();
            bool failedValidation = false;

            // The checks run one after another, and none is skipped when an earlier one fails.
            if (!TestConnectionString(msgs))
            {
                failedValidation = true;
            }

            if (!TestMSMQPaths(msgs))
            {
                failedValidation = true;
            }

            if (!TestPathsExist(msgs))
            {
                failedValidation = true;
            }

            return new Pair<bool, string>(!failedValidation, msgs.ToString());
        }

        /// <summary>
        /// The first exception of any kind ends the loop and returns false, so later entries go
        /// unchecked. This covers an unknown provider, a missing providerName attribute and a
        /// failed Open.
        /// </summary>
        private bool TestConnectionString(StringBuilder error)
        {
            var connStringXPath = "configuration/connectionStrings/add";

            try
            {
                // Entries with an empty or missing connectionString attribute are skipped.
                var connStringAdds = doc.SelectNodes(connStringXPath).Cast<XmlNode>().Where(n => n != null && n.Attributes["connectionString"] != null && !string.IsNullOrEmpty(n.Attributes["connectionString"].InnerText));

                foreach (var connStringAdd in connStringAdds)
                {
                    var factory = 
                        DbProviderFactories.GetFactory(connStringAdd.Attributes["providerName"].InnerText);

                    // The connection is opened only to prove it works, and it is disposed right
                    // away.
                    using (var conn = factory.CreateConnection())
                    {
                        conn.ConnectionString = connStringAdd.Attributes["connectionString"].InnerText;
                        conn.Open();
                    }
                }
            }
            catch (Exception ex)
            {
                error.AppendLine("\nERR0R:" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A value counts as a queue path if it starts with FormatName:DIRECT (case-sensitive), or
        /// if it starts with a dot and contains private$ in any case, such as .\private$\orders.
        /// Other values are ignored.
        /// </summary>
        private bool TestMSMQPaths(StringBuilder error)
        {
            var appSettingAdds = doc.SelectNodes(appSettingsValuesXp).Cast<XmlNode>().Where(n => n != null && !string.IsNullOrEmpty(n.InnerText));

            foreach (var appsetting in appSettingAdds)
            {                
                var appsettingValue = appsetting.InnerText;
                
                if (appsettingValue.StartsWith("FormatName:DIRECT") || 
                    (appsettingValue.StartsWith(".") && appsettingValue.ToLowerInvariant().Contains("private$")))
                {
                    try
                    {
                        // Only the constructor runs here. The first path whose construction throws
                        // stops the check and returns false.
                        using (var queue = new MessageQueue(appsettingValue))
                        {
                        }                        
                    }
                    catch (Exception ex)
                    {
                        error.AppendLine("\nERR0R:" + ex.Message);
                        return false;
                    }
                }                
            }                                       

            return true;
        }

        private bool TestPathsExist(StringBuilder error)
        {
            // The prefixes are the logical drive roots plus \\ for UNC paths. All are lowercased
            // so the StartsWith test ignores case.
            var diskDrives = Directory.GetLogicalDrives().ToList();
            diskDrives.Add(@"\\");
            diskDrives = diskDrives.Select(d => d.ToLowerInvariant()).ToList();

            var appSettingAdds = doc.SelectNodes(appSettingsValuesXp).Cast<XmlNode>().Where(n => n != null && !string.IsNullOrEmpty(n.InnerText));

            foreach (var appsetting in appSettingAdds.Select(n => n.InnerText.ToLowerInvariant()))
            {
                foreach (string disk in diskDrives)
                {
                    if (appsetting.StartsWith(disk))
                    {
                        // For example, C:\Logs becomes c:\logs and matches the root c:\. A
                        // directory that does not exist, or a path naming a file, returns false at
                        // the first one found.
                        if (!Directory.Exists(appsetting))
                        {
                            error.AppendLine("\nERR0R: Path does not exist : " + appsetting);
                            return false;
                        }
                    }
                }

            }                                           

            return true;

        }

    }

}
