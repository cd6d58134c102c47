/*
 * Tests the generated WCF configuration and the plugin manifest reader. Generate builds a config
 * for the Echo contract and service from the template in SOAP or REST form. Port finds the base
 * address of one scheme and checks its host and port. The manifest test writes a well-formed and a
 * malformed Plugins.xml under the plugins folder and reads them back through the manifest
 * functions. It deletes that folder afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Config;
using Microsoft.FSharp.Core;
using Xunit;

namespace Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// Test data is initialised before every test, since xUnit creates a new instance per test.
        /// </summary>
        public ConfigTests() { TestData.Init(); }

        static XmlDocument Generate(bool isREST)
        {
            var doc = new XmlDocument();
            // The last argument picks the REST form of the template.
            doc.LoadXml(WCFConfigTemplateOps.template.GetConfig("Echo.IEcho", "Echo.Service", isREST));
            Assert.Equal("Echo.IEcho", doc.SelectSingleNode("//service[@name='Echo.Service']/endpoint/@contract").Value);
            return doc;
        }

        /// <summary>The base address's port, in the portRange of App.config and free.</summary>
        static int Port(XmlDocument doc, string scheme)
        {
            // Single fails if the config has no base address of the scheme, or more than one.
            var uri = new Uri(doc.SelectNodes(WCFConfig.serviceBaseAddrXpath("Echo.Service")).Cast<XmlNode>()
                .Select(a => a.Value).Single(a => a.StartsWith(scheme + "://")));
            Assert.Equal(Environment.MachineName, uri.Host, StringComparer.OrdinalIgnoreCase);
            Assert.InRange(uri.Port, 20000, 20999);
            // The port must also be free at the moment of the check.
            Assert.True(TcpPortOps.tcp.IsAvailable(uri.Port));
            return uri.Port;
        }

        [Fact]
        public void SOAP_and_REST_configs_name_the_service_on_free_ports()
        {
            var soap = Generate(false);
            // The SOAP config has both an http and a net.tcp base address, on distinct ports.
            Assert.NotEqual(Port(soap, "http"), Port(soap, "net.tcp"));
            // Four endpoints of the service carry the Echo.IEcho contract in the SOAP form.
            Assert.Equal(4, soap.SelectNodes(WCFConfig.serviceEndpointXpath("Echo.Service") + "[@contract='Echo.IEcho']").Count);
            var rest = Generate(true);
            Port(rest, "http");
            // SelectSingleNode reads the first endpoint, which in REST form uses webHttpBinding.
            Assert.Equal("webHttpBinding", rest.SelectSingleNode(WCFConfig.serviceEndpointXpath("Echo.Service") + "/@binding").Value);
        }

        [Fact]
        public void A_manifest_gives_its_plugins_matched_by_rule_and_a_malformed_one_is_set_apart()
        {
            PluginManifestOps.checkPluginsBasePath();
            // A fresh GUID folder under the executable's plugins folder keeps this test's
            // manifests apart; the finally block deletes it.
            string dir = Path.Combine(Utils.exePath, "plugins", Guid.NewGuid().ToString("N"));
            string good = Path.Combine(dir, "good", "Plugins.xml"), bad = Path.Combine(dir, "bad", "Plugins.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(good));
            Directory.CreateDirectory(Path.GetDirectoryName(bad));
            File.WriteAllText(good, @"<Plugins>
  <ServiceHostPlugins>
    <ServiceHostPlugin type='Echo.Plugin, Echo' enabled='true'>
      <Info><Name>Errors</Name><Priority>1</Priority></Info>
      <MatchingRule><MatchType>Regex</MatchType><Value>^Echo\.</Value></MatchingRule>
      <Configuration><Settings><ConfigSetting><Key>maxRows</Key><Value>50</Value></ConfigSetting></Settings></Configuration>
    </ServiceHostPlugin>
  </ServiceHostPlugins>
  <NodeUIPlugins>
    <NodeUIPlugin type='Echo.UI, Echo' enabled='true'>
      <Info><Name>Chart</Name></Info>
      <MatchingRule><MatchType>ExactMatch</MatchType><Value>Echo.Service</Value></MatchingRule>
    </NodeUIPlugin>
  </NodeUIPlugins>
</Plugins>");
            // Truncated XML that cannot be parsed.
            File.WriteAllText(bad, "<Plugins><ServiceHostPlugins>");
            try
            {
                // Filters the valid manifests by whether a plugin matches the given service,
                // pairing each manifest path with its plugins.
                Func<string, Tuple<string, Plugins>[]> matching = svc => PluginManifestOps.getValidPlugins(
                    FSharpFunc<Plugins, bool>.FromConverter(p => PluginManifestOps.serviceMatchedFilter(svc, p)));
                // The Regex rule ^Echo\. matches Echo.Service, so the good manifest holds exactly
                // one server plugin.
                var found = matching("Echo.Service").Single(x => x.Item1 == good).Item2.ServiceHostPlugins.Single();
                Assert.True(found.IsEnabled);
                // Name and Priority come from Info, and maxRows comes from the settings as the
                // string 50.
                Assert.Equal(new object[] { "Errors", 1, "50" }, new object[] { found.PluginInfo.Name, found.PluginInfo.Priority, found.ConfigurationSettings.ToNameValueCollection()["maxRows"] });
                // Other.Service fails the regex, so the good manifest is left out.
                Assert.DoesNotContain(matching("Other.Service"), x => x.Item1 == good);
                // UI plugins are keyed by manifest path; the ExactMatch rule is not applied here.
                Assert.Equal("Chart", PluginManifestOps.getValidUIPlugins()[good].Single().PluginInfo.Name);
                // The malformed manifest appears in the second list, and its fourth item holds a
                // value.
                Assert.NotNull(PluginManifestOps.getAllPlugins().Item2.Single(x => x.Item2 == bad).Item4.Value);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
