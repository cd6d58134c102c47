using System;
using System.Text;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Common;

namespace BraviNo.FS.CyvaTor.Config
{
    /// <summary>
    /// Static facade over Config.Template. Every member reads straight through to it, so values,
    /// templates and the writer are whatever that type supplies when the member is read.
    /// </summary>
    public static class WCFConfigTemplateOps
    {
        /// <summary>
        /// Whole REST configuration text, exposed as a string from Config.Template.
        /// </summary>
        internal static string restCfgTemplate { get { return Config.Template.restCfgTemplate; }}

        #region Template Fragment Builders

        /// <summary>
        /// Each restFragment property returns the StringBuilder that Config.Template holds under
        /// the same name. They are numbered 01 to 35 and pass through unchanged. Whether a read
        /// gets a shared builder or a new one depends on Config.Template. If it is shared,
        /// appending to it would change what later readers see.
        /// </summary>
        internal static StringBuilder restFragment01 { get { return Config.Template.restFragment01; } }
        internal static StringBuilder restFragment02 { get { return Config.Template.restFragment02; } }
        internal static StringBuilder restFragment03 { get { return Config.Template.restFragment03; } }
        internal static StringBuilder restFragment04 { get { return Config.Template.restFragment04; } }
        internal static StringBuilder restFragment05 { get { return Config.Template.restFragment05; } }
        internal static StringBuilder restFragment06 { get { return Config.Template.restFragment06; } }
        internal static StringBuilder restFragment07 { get { return Config.Template.restFragment07; } }
        internal static StringBuilder restFragment08 { get { return Config.Template.restFragment08; } }
        internal static StringBuilder restFragment09 { get { return Config.Template.restFragment09; } }
        internal static StringBuilder restFragment10 { get { return Config.Template.restFragment10; } }
        internal static StringBuilder restFragment11 { get { return Config.Template.restFragment11; } }
        internal static StringBuilder restFragment12 { get { return Config.Template.restFragment12; } }
        internal static StringBuilder restFragment13 { get { return Config.Template.restFragment13; } }
        internal static StringBuilder restFragment14 { get { return Config.Template.restFragment14; } }
        internal static StringBuilder restFragment15 { get { return Config.Template.restFragment15; } }
        internal static StringBuilder restFragment16 { get { return Config.Template.restFragment16; } }
        internal static StringBuilder restFragment17 { get { return Config.Template.restFragment17; } }
        internal static StringBuilder restFragment18 { get { return Config.Template.restFragment18; } }
        internal static StringBuilder restFragment19 { get { return Config.Template.restFragment19; } }
        internal static StringBuilder restFragment20 { get { return Config.Template.restFragment20; } }
        internal static StringBuilder restFragment21 { get { return Config.Template.restFragment21; } }
        internal static StringBuilder restFragment22 { get { return Config.Template.restFragment22; } }
        internal static StringBuilder restFragment23 { get { return Config.Template.restFragment23; } }
        internal static StringBuilder restFragment24 { get { return Config.Template.restFragment24; } }
        internal static StringBuilder restFragment25 { get { return Config.Template.restFragment25; } }
        internal static StringBuilder restFragment26 { get { return Config.Template.restFragment26; } }
        internal static StringBuilder restFragment27 { get { return Config.Template.restFragment27; } }
        internal static StringBuilder restFragment28 { get { return Config.Template.restFragment28; } }
        internal static StringBuilder restFragment29 { get { return Config.Template.restFragment29; } }
        internal static StringBuilder restFragment30 { get { return Config.Template.restFragment30; } }
        internal static StringBuilder restFragment31 { get { return Config.Template.restFragment31; } }
        internal static StringBuilder restFragment32 { get { return Config.Template.restFragment32; } }
        internal static StringBuilder restFragment33 { get { return Config.Template.restFragment33; } }
        internal static StringBuilder restFragment34 { get { return Config.Template.restFragment34; } }
        internal static StringBuilder restFragment35 { get { return Config.Template.restFragment35; } }
        /// <summary>
        /// Whole standard service configuration text, exposed as a string in the same way as the
        /// REST template.
        /// </summary>
        internal static string wcfCfgTemplate { get { return Config.Template.wcfCfgTemplate; }}
        /// <summary>
        /// wcfFragment01 to wcfFragment96 follow the same pass-through rule as the REST fragments,
        /// one property per Config.Template member with the same name.
        /// </summary>
        internal static StringBuilder wcfFragment01 { get { return Config.Template.wcfFragment01; } }
        internal static StringBuilder wcfFragment02 { get { return Config.Template.wcfFragment02; } }
        internal static StringBuilder wcfFragment03 { get { return Config.Template.wcfFragment03; } }
        internal static StringBuilder wcfFragment04 { get { return Config.Template.wcfFragment04; } }
        internal static StringBuilder wcfFragment05 { get { return Config.Template.wcfFragment05; } }
        internal static StringBuilder wcfFragment06 { get { return Config.Template.wcfFragment06; } }
        internal static StringBuilder wcfFragment07 { get { return Config.Template.wcfFragment07; } }
        internal static StringBuilder wcfFragment08 { get { return Config.Template.wcfFragment08; } }
        internal static StringBuilder wcfFragment09 { get { return Config.Template.wcfFragment09; } }
        internal static StringBuilder wcfFragment10 { get { return Config.Template.wcfFragment10; } }
        internal static StringBuilder wcfFragment11 { get { return Config.Template.wcfFragment11; } }
        internal static StringBuilder wcfFragment12 { get { return Config.Template.wcfFragment12; } }
        internal static StringBuilder wcfFragment13 { get { return Config.Template.wcfFragment13; } }
        internal static StringBuilder wcfFragment14 { get { return Config.Template.wcfFragment14; } }
        internal static StringBuilder wcfFragment15 { get { return Config.Template.wcfFragment15; } }
        internal static StringBuilder wcfFragment16 { get { return Config.Template.wcfFragment16; } }
        internal static StringBuilder wcfFragment17 { get { return Config.Template.wcfFragment17; } }
        internal static StringBuilder wcfFragment18 { get { return Config.Template.wcfFragment18; } }
        internal static StringBuilder wcfFragment19 { get { return Config.Template.wcfFragment19; } }
        internal static StringBuilder wcfFragment20 { get { return Config.Template.wcfFragment20; } }
        internal static StringBuilder wcfFragment21 { get { return Config.Template.wcfFragment21; } }
        internal static StringBuilder wcfFragment22 { get { return Config.Template.wcfFragment22; } }
        internal static StringBuilder wcfFragment23 { get { return Config.Template.wcfFragment23; } }
        internal static StringBuilder wcfFragment24 { get { return Config.Template.wcfFragment24; } }
        internal static StringBuilder wcfFragment25 { get { return Config.Template.wcfFragment25; } }
        internal static StringBuilder wcfFragment26 { get { return Config.Template.wcfFragment26; } }
        internal static StringBuilder wcfFragment27 { get { return Config.Template.wcfFragment27; } }
        internal static StringBuilder wcfFragment28 { get { return Config.Template.wcfFragment28; } }
        internal static StringBuilder wcfFragment29 { get { return Config.Template.wcfFragment29; } }
        internal static StringBuilder wcfFragment30 { get { return Config.Template.wcfFragment30; } }
        internal static StringBuilder wcfFragment31 { get { return Config.Template.wcfFragment31; } }
        internal static StringBuilder wcfFragment32 { get { return Config.Template.wcfFragment32; } }
        internal static StringBuilder wcfFragment33 { get { return Config.Template.wcfFragment33; } }
        internal static StringBuilder wcfFragment34 { get { return Config.Template.wcfFragment34; } }
        internal static StringBuilder wcfFragment35 { get { return Config.Template.wcfFragment35; } }
        internal static StringBuilder wcfFragment36 { get { return Config.Template.wcfFragment36; } }
        internal static StringBuilder wcfFragment37 { get { return Config.Template.wcfFragment37; } }
        internal static StringBuilder wcfFragment38 { get { return Config.Template.wcfFragment38; } }
        internal static StringBuilder wcfFragment39 { get { return Config.Template.wcfFragment39; } }
        internal static StringBuilder wcfFragment40 { get { return Config.Template.wcfFragment40; } }
        internal static StringBuilder wcfFragment41 { get { return Config.Template.wcfFragment41; } }
        internal static StringBuilder wcfFragment42 { get { return Config.Template.wcfFragment42; } }
        internal static StringBuilder wcfFragment43 { get { return Config.Template.wcfFragment43; } }
        internal static StringBuilder wcfFragment44 { get { return Config.Template.wcfFragment44; } }
        internal static StringBuilder wcfFragment45 { get { return Config.Template.wcfFragment45; } }
        internal static StringBuilder wcfFragment46 { get { return Config.Template.wcfFragment46; } }
        internal static StringBuilder wcfFragment47 { get { return Config.Template.wcfFragment47; } }
        internal static StringBuilder wcfFragment48 { get { return Config.Template.wcfFragment48; } }
        internal static StringBuilder wcfFragment49 { get { return Config.Template.wcfFragment49; } }
        internal static StringBuilder wcfFragment50 { get { return Config.Template.wcfFragment50; } }
        internal static StringBuilder wcfFragment51 { get { return Config.Template.wcfFragment51; } }
        internal static StringBuilder wcfFragment52 { get { return Config.Template.wcfFragment52; } }
        internal static StringBuilder wcfFragment53 { get { return Config.Template.wcfFragment53; } }
        internal static StringBuilder wcfFragment54 { get { return Config.Template.wcfFragment54; } }
        internal static StringBuilder wcfFragment55 { get { return Config.Template.wcfFragment55; } }
        internal static StringBuilder wcfFragment56 { get { return Config.Template.wcfFragment56; } }
        internal static StringBuilder wcfFragment57 { get { return Config.Template.wcfFragment57; } }
        internal static StringBuilder wcfFragment58 { get { return Config.Template.wcfFragment58; } }
        internal static StringBuilder wcfFragment59 { get { return Config.Template.wcfFragment59; } }
        internal static StringBuilder wcfFragment60 { get { return Config.Template.wcfFragment60; } }
        internal static StringBuilder wcfFragment61 { get { return Config.Template.wcfFragment61; } }
        internal static StringBuilder wcfFragment62 { get { return Config.Template.wcfFragment62; } }
        internal static StringBuilder wcfFragment63 { get { return Config.Template.wcfFragment63; } }
        internal static StringBuilder wcfFragment64 { get { return Config.Template.wcfFragment64; } }
        internal static StringBuilder wcfFragment65 { get { return Config.Template.wcfFragment65; } }
        internal static StringBuilder wcfFragment66 { get { return Config.Template.wcfFragment66; } }
        internal static StringBuilder wcfFragment67 { get { return Config.Template.wcfFragment67; } }
        internal static StringBuilder wcfFragment68 { get { return Config.Template.wcfFragment68; } }
        internal static StringBuilder wcfFragment69 { get { return Config.Template.wcfFragment69; } }
        internal static StringBuilder wcfFragment70 { get { return Config.Template.wcfFragment70; } }
        internal static StringBuilder wcfFragment71 { get { return Config.Template.wcfFragment71; } }
        internal static StringBuilder wcfFragment72 { get { return Config.Template.wcfFragment72; } }
        internal static StringBuilder wcfFragment73 { get { return Config.Template.wcfFragment73; } }
        internal static StringBuilder wcfFragment74 { get { return Config.Template.wcfFragment74; } }
        internal static StringBuilder wcfFragment75 { get { return Config.Template.wcfFragment75; } }
        internal static StringBuilder wcfFragment76 { get { return Config.Template.wcfFragment76; } }
        internal static StringBuilder wcfFragment77 { get { return Config.Template.wcfFragment77; } }
        internal static StringBuilder wcfFragment78 { get { return Config.Template.wcfFragment78; } }
        internal static StringBuilder wcfFragment79 { get { return Config.Template.wcfFragment79; } }
        internal static StringBuilder wcfFragment80 { get { return Config.Template.wcfFragment80; } }
        internal static StringBuilder wcfFragment81 { get { return Config.Template.wcfFragment81; } }
        internal static StringBuilder wcfFragment82 { get { return Config.Template.wcfFragment82; } }
        internal static StringBuilder wcfFragment83 { get { return Config.Template.wcfFragment83; } }
        internal static StringBuilder wcfFragment84 { get { return Config.Template.wcfFragment84; } }
        internal static StringBuilder wcfFragment85 { get { return Config.Template.wcfFragment85; } }
        internal static StringBuilder wcfFragment86 { get { return Config.Template.wcfFragment86; } }
        internal static StringBuilder wcfFragment87 { get { return Config.Template.wcfFragment87; } }
        internal static StringBuilder wcfFragment88 { get { return Config.Template.wcfFragment88; } }
        internal static StringBuilder wcfFragment89 { get { return Config.Template.wcfFragment89; } }
        internal static StringBuilder wcfFragment90 { get { return Config.Template.wcfFragment90; } }
        internal static StringBuilder wcfFragment91 { get { return Config.Template.wcfFragment91; } }
        internal static StringBuilder wcfFragment92 { get { return Config.Template.wcfFragment92; } }
        internal static StringBuilder wcfFragment93 { get { return Config.Template.wcfFragment93; } }
        internal static StringBuilder wcfFragment94 { get { return Config.Template.wcfFragment94; } }
        internal static StringBuilder wcfFragment95 { get { return Config.Template.wcfFragment95; } }
        internal static StringBuilder wcfFragment96 { get { return Config.Template.wcfFragment96; } }
        #endregion

        #region Port assignment methods

        /// <summary>
        /// The port range comes as a pair from Config.Template. Nothing here checks that it matches
        /// portMin and portMax.
        /// </summary>
        internal static Tuple<int, int> portRange { get { return Config.Template.portRange; }}
        /// <summary>
        /// Port value as text from Config.Template, kept beside the numeric bounds.
        /// </summary>
        internal static string portText { get { return Config.Template.portText; }}
        /// <summary>
        /// Lower bound for port scans. It is public, unlike the range tuple and the port text.
        /// </summary>
        public static int portMin { get { return Config.Template.portMin; }}
        /// <summary>
        /// Upper bound for port scans. findOpenPort treats its max argument as inclusive.
        /// </summary>
        public static int portMax { get { return Config.Template.portMax; }}

        /// <summary>
        /// Scans upward from portToCheck one port at a time and returns the first port that
        /// TcpPortOps.tcp.IsAvailable accepts. Both ends of the range count: with portToCheck 8000
        /// and max 8002, it tries 8000, 8001 and 8002 and throws only once it reaches 8003. When
        /// portToCheck already exceeds max, it throws before checking any port. The loop always
        /// ends in a return or a throw, so the while(true) needs no exit of its own.
        /// </summary>
        internal static int findOpenPort(int portToCheck, int max)
        {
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
            /// Writes content to fullPath as indented UTF-8 XML through the shared file helper.
            /// </summary>
            public void WriteToFile(string fullPath, string content)
            {
                // The content is passed through the UTF-8 XML pretty printer before it reaches
                // disk, so it has to be well-formed XML. Text that the printer cannot handle fails
                // here, and the write is never attempted.
                Utils.stringToFile(fullPath, Utils.xmlPrettryPrintUTF8.Invoke(content));
            }
        }

        /// <summary>
        /// Shared IWCFConfigTemplate from Config.Template, used by callers to write configuration
        /// files.
        /// </summary>
        public static IWCFConfigTemplate template { get { return Config.Template.template; } }
    }
}
