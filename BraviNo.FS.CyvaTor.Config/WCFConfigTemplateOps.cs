/*
 * Publishes, through read-only static properties, the configuration templates, fragment builders,
 * port range and shared writer that WCFConfigTemplateStartup holds, and adds the port scan and
 * writer type that use them. Nothing is cached here: each getter reads the startup type again on
 * every access, so every value depends on that type having been set up first. A configuration is
 * produced by calling GetConfig on template. GetConfig takes one or two free ports from
 * findOpenPort within portMin to portMax, then fills placeholders in the REST or standard template
 * string. WriteToFile then takes text such as that result, pretty-prints it as UTF-8 XML and saves
 * it through Utils.
 */
using System;
using System.Text;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Common;

namespace BraviNo.FS.CyvaTor.Config
{
    /// <summary>
    /// Static facade over WCFConfigTemplateStartup. Every member reads straight through to it, so
    /// values, templates and the writer are whatever that type built when it was initialised.
    /// </summary>
    public static class WCFConfigTemplateOps
    {
        /// <summary>
        /// Whole REST configuration text, exposed as a string from WCFConfigTemplateStartup.
        /// </summary>
        internal static string restConfigTemplate { get { return WCFConfigTemplateStartup.restConfigTemplate; }}

        #region Template Fragment Builders

        /// <summary>
        /// Each of these properties returns what WCFConfigTemplateStartup holds under its name: the
        /// REST builder, then restLine01 to restLine34. AppendLine returns its own builder, so
        /// all of them are the one shared builder, and appending to it would change what later
        /// readers see.
        /// </summary>
        internal static StringBuilder restConfigBuilder { get { return WCFConfigTemplateStartup.restConfigBuilder; } }
        /// <summary>
        /// restLine01 opens the REST fragment series, numbered with two digits so the 34 members
        /// read in order. Like every getter here, it returns exactly what the matching startup
        /// field holds at the moment of the read, null included, with no check, copy or conversion
        /// made in this class.
        /// </summary>
        internal static StringBuilder restLine01 { get { return WCFConfigTemplateStartup.restLine01; } }
        internal static StringBuilder restLine02 { get { return WCFConfigTemplateStartup.restLine02; } }
        internal static StringBuilder restLine03 { get { return WCFConfigTemplateStartup.restLine03; } }
        internal static StringBuilder restLine04 { get { return WCFConfigTemplateStartup.restLine04; } }
        internal static StringBuilder restLine05 { get { return WCFConfigTemplateStartup.restLine05; } }
        internal static StringBuilder restLine06 { get { return WCFConfigTemplateStartup.restLine06; } }
        internal static StringBuilder restLine07 { get { return WCFConfigTemplateStartup.restLine07; } }
        internal static StringBuilder restLine08 { get { return WCFConfigTemplateStartup.restLine08; } }
        internal static StringBuilder restLine09 { get { return WCFConfigTemplateStartup.restLine09; } }
        internal static StringBuilder restLine10 { get { return WCFConfigTemplateStartup.restLine10; } }
        internal static StringBuilder restLine11 { get { return WCFConfigTemplateStartup.restLine11; } }
        internal static StringBuilder restLine12 { get { return WCFConfigTemplateStartup.restLine12; } }
        internal static StringBuilder restLine13 { get { return WCFConfigTemplateStartup.restLine13; } }
        internal static StringBuilder restLine14 { get { return WCFConfigTemplateStartup.restLine14; } }
        internal static StringBuilder restLine15 { get { return WCFConfigTemplateStartup.restLine15; } }
        internal static StringBuilder restLine16 { get { return WCFConfigTemplateStartup.restLine16; } }
        /// <summary>
        /// The REST getters differ only in their number. Each one names its startup field directly,
        /// so a new fragment needs a field of the same name in WCFConfigTemplateStartup or this
        /// class will not compile.
        /// </summary>
        internal static StringBuilder restLine17 { get { return WCFConfigTemplateStartup.restLine17; } }
        internal static StringBuilder restLine18 { get { return WCFConfigTemplateStartup.restLine18; } }
        internal static StringBuilder restLine19 { get { return WCFConfigTemplateStartup.restLine19; } }
        internal static StringBuilder restLine20 { get { return WCFConfigTemplateStartup.restLine20; } }
        internal static StringBuilder restLine21 { get { return WCFConfigTemplateStartup.restLine21; } }
        internal static StringBuilder restLine22 { get { return WCFConfigTemplateStartup.restLine22; } }
        internal static StringBuilder restLine23 { get { return WCFConfigTemplateStartup.restLine23; } }
        internal static StringBuilder restLine24 { get { return WCFConfigTemplateStartup.restLine24; } }
        internal static StringBuilder restLine25 { get { return WCFConfigTemplateStartup.restLine25; } }
        internal static StringBuilder restLine26 { get { return WCFConfigTemplateStartup.restLine26; } }
        internal static StringBuilder restLine27 { get { return WCFConfigTemplateStartup.restLine27; } }
        internal static StringBuilder restLine28 { get { return WCFConfigTemplateStartup.restLine28; } }
        internal static StringBuilder restLine29 { get { return WCFConfigTemplateStartup.restLine29; } }
        internal static StringBuilder restLine30 { get { return WCFConfigTemplateStartup.restLine30; } }
        internal static StringBuilder restLine31 { get { return WCFConfigTemplateStartup.restLine31; } }
        internal static StringBuilder restLine32 { get { return WCFConfigTemplateStartup.restLine32; } }
        internal static StringBuilder restLine33 { get { return WCFConfigTemplateStartup.restLine33; } }
        /// <summary>
        /// restLine34 is the last REST fragment. The standard series below restarts at 01, so
        /// restLine and defaultLine members with the same number read different startup fields.
        /// </summary>
        internal static StringBuilder restLine34 { get { return WCFConfigTemplateStartup.restLine34; } }
        /// <summary>
        /// Whole standard service configuration text, exposed as a string in the same way as the
        /// REST template.
        /// </summary>
        internal static string defaultConfigTemplate { get { return WCFConfigTemplateStartup.defaultConfigTemplate; }}
        /// <summary>
        /// defaultConfigBuilder and defaultLine01 to defaultLine95 follow the same pass-through rule
        /// as the REST ones.
        /// </summary>
        internal static StringBuilder defaultConfigBuilder { get { return WCFConfigTemplateStartup.defaultConfigBuilder; } }
        /// <summary>
        /// defaultLine01 starts the standard series. These members are internal, so code outside
        /// this assembly cannot reach either series through this class; of this class's members,
        /// only portMin, portMax and template are public.
        /// </summary>
        internal static StringBuilder defaultLine01 { get { return WCFConfigTemplateStartup.defaultLine01; } }
        internal static StringBuilder defaultLine02 { get { return WCFConfigTemplateStartup.defaultLine02; } }
        internal static StringBuilder defaultLine03 { get { return WCFConfigTemplateStartup.defaultLine03; } }
        internal static StringBuilder defaultLine04 { get { return WCFConfigTemplateStartup.defaultLine04; } }
        internal static StringBuilder defaultLine05 { get { return WCFConfigTemplateStartup.defaultLine05; } }
        internal static StringBuilder defaultLine06 { get { return WCFConfigTemplateStartup.defaultLine06; } }
        internal static StringBuilder defaultLine07 { get { return WCFConfigTemplateStartup.defaultLine07; } }
        internal static StringBuilder defaultLine08 { get { return WCFConfigTemplateStartup.defaultLine08; } }
        internal static StringBuilder defaultLine09 { get { return WCFConfigTemplateStartup.defaultLine09; } }
        internal static StringBuilder defaultLine10 { get { return WCFConfigTemplateStartup.defaultLine10; } }
        internal static StringBuilder defaultLine11 { get { return WCFConfigTemplateStartup.defaultLine11; } }
        internal static StringBuilder defaultLine12 { get { return WCFConfigTemplateStartup.defaultLine12; } }
        internal static StringBuilder defaultLine13 { get { return WCFConfigTemplateStartup.defaultLine13; } }
        internal static StringBuilder defaultLine14 { get { return WCFConfigTemplateStartup.defaultLine14; } }
        internal static StringBuilder defaultLine15 { get { return WCFConfigTemplateStartup.defaultLine15; } }
        internal static StringBuilder defaultLine16 { get { return WCFConfigTemplateStartup.defaultLine16; } }
        internal static StringBuilder defaultLine17 { get { return WCFConfigTemplateStartup.defaultLine17; } }
        internal static StringBuilder defaultLine18 { get { return WCFConfigTemplateStartup.defaultLine18; } }
        internal static StringBuilder defaultLine19 { get { return WCFConfigTemplateStartup.defaultLine19; } }
        internal static StringBuilder defaultLine20 { get { return WCFConfigTemplateStartup.defaultLine20; } }
        internal static StringBuilder defaultLine21 { get { return WCFConfigTemplateStartup.defaultLine21; } }
        internal static StringBuilder defaultLine22 { get { return WCFConfigTemplateStartup.defaultLine22; } }
        internal static StringBuilder defaultLine23 { get { return WCFConfigTemplateStartup.defaultLine23; } }
        internal static StringBuilder defaultLine24 { get { return WCFConfigTemplateStartup.defaultLine24; } }
        internal static StringBuilder defaultLine25 { get { return WCFConfigTemplateStartup.defaultLine25; } }
        internal static StringBuilder defaultLine26 { get { return WCFConfigTemplateStartup.defaultLine26; } }
        internal static StringBuilder defaultLine27 { get { return WCFConfigTemplateStartup.defaultLine27; } }
        internal static StringBuilder defaultLine28 { get { return WCFConfigTemplateStartup.defaultLine28; } }
        internal static StringBuilder defaultLine29 { get { return WCFConfigTemplateStartup.defaultLine29; } }
        internal static StringBuilder defaultLine30 { get { return WCFConfigTemplateStartup.defaultLine30; } }
        internal static StringBuilder defaultLine31 { get { return WCFConfigTemplateStartup.defaultLine31; } }
        internal static StringBuilder defaultLine32 { get { return WCFConfigTemplateStartup.defaultLine32; } }
        internal static StringBuilder defaultLine33 { get { return WCFConfigTemplateStartup.defaultLine33; } }
        internal static StringBuilder defaultLine34 { get { return WCFConfigTemplateStartup.defaultLine34; } }
        internal static StringBuilder defaultLine35 { get { return WCFConfigTemplateStartup.defaultLine35; } }
        internal static StringBuilder defaultLine36 { get { return WCFConfigTemplateStartup.defaultLine36; } }
        internal static StringBuilder defaultLine37 { get { return WCFConfigTemplateStartup.defaultLine37; } }
        internal static StringBuilder defaultLine38 { get { return WCFConfigTemplateStartup.defaultLine38; } }
        internal static StringBuilder defaultLine39 { get { return WCFConfigTemplateStartup.defaultLine39; } }
        internal static StringBuilder defaultLine40 { get { return WCFConfigTemplateStartup.defaultLine40; } }
        internal static StringBuilder defaultLine41 { get { return WCFConfigTemplateStartup.defaultLine41; } }
        internal static StringBuilder defaultLine42 { get { return WCFConfigTemplateStartup.defaultLine42; } }
        internal static StringBuilder defaultLine43 { get { return WCFConfigTemplateStartup.defaultLine43; } }
        internal static StringBuilder defaultLine44 { get { return WCFConfigTemplateStartup.defaultLine44; } }
        internal static StringBuilder defaultLine45 { get { return WCFConfigTemplateStartup.defaultLine45; } }
        internal static StringBuilder defaultLine46 { get { return WCFConfigTemplateStartup.defaultLine46; } }
        internal static StringBuilder defaultLine47 { get { return WCFConfigTemplateStartup.defaultLine47; } }
        /// <summary>
        /// The getters take no lock and only read static fields. StringBuilder instance members are
        /// not synchronised, so threads that append to a returned builder at the same time must
        /// coordinate among themselves.
        /// </summary>
        internal static StringBuilder defaultLine48 { get { return WCFConfigTemplateStartup.defaultLine48; } }
        internal static StringBuilder defaultLine49 { get { return WCFConfigTemplateStartup.defaultLine49; } }
        internal static StringBuilder defaultLine50 { get { return WCFConfigTemplateStartup.defaultLine50; } }
        internal static StringBuilder defaultLine51 { get { return WCFConfigTemplateStartup.defaultLine51; } }
        internal static StringBuilder defaultLine52 { get { return WCFConfigTemplateStartup.defaultLine52; } }
        internal static StringBuilder defaultLine53 { get { return WCFConfigTemplateStartup.defaultLine53; } }
        internal static StringBuilder defaultLine54 { get { return WCFConfigTemplateStartup.defaultLine54; } }
        internal static StringBuilder defaultLine55 { get { return WCFConfigTemplateStartup.defaultLine55; } }
        internal static StringBuilder defaultLine56 { get { return WCFConfigTemplateStartup.defaultLine56; } }
        internal static StringBuilder defaultLine57 { get { return WCFConfigTemplateStartup.defaultLine57; } }
        internal static StringBuilder defaultLine58 { get { return WCFConfigTemplateStartup.defaultLine58; } }
        internal static StringBuilder defaultLine59 { get { return WCFConfigTemplateStartup.defaultLine59; } }
        internal static StringBuilder defaultLine60 { get { return WCFConfigTemplateStartup.defaultLine60; } }
        internal static StringBuilder defaultLine61 { get { return WCFConfigTemplateStartup.defaultLine61; } }
        internal static StringBuilder defaultLine62 { get { return WCFConfigTemplateStartup.defaultLine62; } }
        internal static StringBuilder defaultLine63 { get { return WCFConfigTemplateStartup.defaultLine63; } }
        internal static StringBuilder defaultLine64 { get { return WCFConfigTemplateStartup.defaultLine64; } }
        internal static StringBuilder defaultLine65 { get { return WCFConfigTemplateStartup.defaultLine65; } }
        internal static StringBuilder defaultLine66 { get { return WCFConfigTemplateStartup.defaultLine66; } }
        internal static StringBuilder defaultLine67 { get { return WCFConfigTemplateStartup.defaultLine67; } }
        internal static StringBuilder defaultLine68 { get { return WCFConfigTemplateStartup.defaultLine68; } }
        internal static StringBuilder defaultLine69 { get { return WCFConfigTemplateStartup.defaultLine69; } }
        internal static StringBuilder defaultLine70 { get { return WCFConfigTemplateStartup.defaultLine70; } }
        internal static StringBuilder defaultLine71 { get { return WCFConfigTemplateStartup.defaultLine71; } }
        internal static StringBuilder defaultLine72 { get { return WCFConfigTemplateStartup.defaultLine72; } }
        internal static StringBuilder defaultLine73 { get { return WCFConfigTemplateStartup.defaultLine73; } }
        internal static StringBuilder defaultLine74 { get { return WCFConfigTemplateStartup.defaultLine74; } }
        internal static StringBuilder defaultLine75 { get { return WCFConfigTemplateStartup.defaultLine75; } }
        internal static StringBuilder defaultLine76 { get { return WCFConfigTemplateStartup.defaultLine76; } }
        internal static StringBuilder defaultLine77 { get { return WCFConfigTemplateStartup.defaultLine77; } }
        internal static StringBuilder defaultLine78 { get { return WCFConfigTemplateStartup.defaultLine78; } }
        internal static StringBuilder defaultLine79 { get { return WCFConfigTemplateStartup.defaultLine79; } }
        internal static StringBuilder defaultLine80 { get { return WCFConfigTemplateStartup.defaultLine80; } }
        internal static StringBuilder defaultLine81 { get { return WCFConfigTemplateStartup.defaultLine81; } }
        internal static StringBuilder defaultLine82 { get { return WCFConfigTemplateStartup.defaultLine82; } }
        internal static StringBuilder defaultLine83 { get { return WCFConfigTemplateStartup.defaultLine83; } }
        internal static StringBuilder defaultLine84 { get { return WCFConfigTemplateStartup.defaultLine84; } }
        internal static StringBuilder defaultLine85 { get { return WCFConfigTemplateStartup.defaultLine85; } }
        internal static StringBuilder defaultLine86 { get { return WCFConfigTemplateStartup.defaultLine86; } }
        internal static StringBuilder defaultLine87 { get { return WCFConfigTemplateStartup.defaultLine87; } }
        internal static StringBuilder defaultLine88 { get { return WCFConfigTemplateStartup.defaultLine88; } }
        internal static StringBuilder defaultLine89 { get { return WCFConfigTemplateStartup.defaultLine89; } }
        internal static StringBuilder defaultLine90 { get { return WCFConfigTemplateStartup.defaultLine90; } }
        internal static StringBuilder defaultLine91 { get { return WCFConfigTemplateStartup.defaultLine91; } }
        internal static StringBuilder defaultLine92 { get { return WCFConfigTemplateStartup.defaultLine92; } }
        internal static StringBuilder defaultLine93 { get { return WCFConfigTemplateStartup.defaultLine93; } }
        internal static StringBuilder defaultLine94 { get { return WCFConfigTemplateStartup.defaultLine94; } }
        /// <summary>
        /// defaultLine95 is the last standard fragment. The port members that follow read none of
        /// these builders, and GetConfig works from the two template strings.
        /// </summary>
        internal static StringBuilder defaultLine95 { get { return WCFConfigTemplateStartup.defaultLine95; } }
        #endregion

        #region Port assignment methods

        /// <summary>
        /// The port range comes as a pair from WCFConfigTemplateStartup; portMin and portMax are
        /// its two items.
        /// </summary>
        internal static Tuple<int, int> portRange { get { return WCFConfigTemplateStartup.portRange; }}
        /// <summary>
        /// The portRange app setting as text, kept beside the numeric bounds.
        /// </summary>
        internal static string portRangeSetting { get { return WCFConfigTemplateStartup.portRangeSetting; }}
        /// <summary>
        /// Lower bound for port scans. It is public, unlike the range tuple and the port text.
        /// </summary>
        public static int portMin { get { return WCFConfigTemplateStartup.portMin; }}
        /// <summary>
        /// Upper bound for port scans. findOpenPort treats its max argument as inclusive.
        /// </summary>
        public static int portMax { get { return WCFConfigTemplateStartup.portMax; }}

        /// <summary>
        /// Scans upward from portToCheck one port at a time and returns the first port that
        /// TcpPortOps.tcp.IsAvailable accepts. Both ends of the range count: with portToCheck 8000
        /// and max 8002, it tries 8000, 8001 and 8002 and throws only once it reaches 8003. When
        /// portToCheck already exceeds max, it throws before checking any port. The loop always
        /// ends in a return or a throw, so the while(true) needs no exit of its own.
        /// </summary>
        internal static int findOpenPort(int portToCheck, int max)
        {
            // portToCheck is passed by value, so the increments inside the loop never change the
            // caller's variable. The number of probes is at most max minus the starting port plus
            // one; with start 8000 and max 8099, that is up to 100 availability checks, each made
            // in turn.
            while (true)
            {
                // This test has to come before the availability check so that no port above max is
                // ever probed or returned. Moving it after the increment would skip portToCheck
                // itself, and moving it after the probe would let max + 1 through. When max is
                // int.MaxValue, the increment below wraps to int.MinValue instead of passing max,
                // so the scan would keep going from negative numbers.
                if (portToCheck > max) { throw new Exception("Unable to find an open port"); }
                // The port is only seen as free at the moment of the check. Nothing here reserves
                // it, so another process can bind it before the caller does.
                if (TcpPortOps.tcp.IsAvailable(portToCheck)) { return portToCheck; }
                // Each miss moves up by exactly one. For example, with 8000 and 8001 taken and
                // 8002 free, the calls to IsAvailable go 8000, 8001, 8002, and 8002 is returned
                // after three probes. No port is skipped, so the result is always the lowest free
                // port from the starting point up to max.
                portToCheck = portToCheck + 1;
            }
        }
        #endregion

        /// <summary>
        /// The writer keeps no state, so serializing it carries no data and every copy writes files
        /// the same way.
        /// </summary>
        [Serializable]
        internal sealed class ConfigTemplateWriter : IWCFConfigTemplate
        {
            /// <summary>
            /// Fills the REST or the SOAP template with the service class and contract, this
            /// machine's name and free ports of the portRange range: the first for HTTP, the next
            /// one above it for TCP (SOAP only).
            /// </summary>
            public string GetConfig(string contract, string className, bool isREST)
            {
                // The HTTP port is searched across the whole configured range, starting at
                // portMin. If no port up to portMax is free, the exception from findOpenPort
                // leaves GetConfig before any template is touched, so the caller gets no partial
                // configuration. For example, with portMin 8000 and 8000 taken, httpPort becomes
                // 8001 if that port is free.
                int httpPort = findOpenPort(portMin, portMax);
                // String.Replace swaps every occurrence of each placeholder, matched by exact,
                // case-sensitive text, and a template without a given placeholder passes through
                // unchanged. The replacements run in the order written, so a className or contract
                // that itself contains a later placeholder such as {MachineName} would be filled
                // by the next step. A null className or contract makes Replace remove that
                // placeholder.
                string config = (isREST ? restConfigTemplate : defaultConfigTemplate)
                    .Replace("{ServiceClass}", className)
                    .Replace("{ServiceContract}", contract)
                    .Replace("{MachineName}", Environment.MachineName)
                    .Replace("{httpPort}", httpPort.ToString());
                // Only the standard template gets a TCP port, and for REST the second scan is
                // never run. The TCP search starts one above httpPort, so the two ports always
                // differ. For example, httpPort 8001 starts the TCP scan at 8002. When httpPort
                // equals portMax, the scan starts above max and throws at once, so the standard
                // template needs a second free port above the HTTP one inside the range. As with
                // HTTP, the port is only free at the moment it was checked.
                return isREST ? config : config.Replace("{tcpPort}", findOpenPort(httpPort + 1, portMax).ToString());
            }

            /// <summary>
            /// Writes content to fullPath as indented UTF-8 XML through the shared file helper.
            /// </summary>
            public void WriteToFile(string fullPath, string content)
            {
                // The content is passed through the UTF-8 XML pretty printer before it reaches
                // disk, so it has to be well-formed XML. Text that the printer cannot handle fails
                // here, and the write is never attempted.
                Utils.stringToFile(fullPath, Utils.xmlPrettyPrintUTF8.Invoke(content));
            }
        }

        /// <summary>
        /// Shared IWCFConfigTemplate from WCFConfigTemplateStartup, used by callers to write
        /// configuration files.
        /// </summary>
        public static IWCFConfigTemplate template { get { return WCFConfigTemplateStartup.template; } }
    }
}
