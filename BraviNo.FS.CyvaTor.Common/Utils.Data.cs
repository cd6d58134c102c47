/*
 * Data helpers in the shared Utils class: a locking memoizer for F# functions, a CRC-32 that names
 * service repositories, assembly-name parsing, XML serialization and indenting, invariant date
 * parsing, SOAP-fault detection and the local IPv4 address. The FSharpFunc fields let F# code call
 * these as plain functions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.FSharp.Core;

namespace BraviNo.FS.CyvaTor.Common
{
    public static partial class Utils
    {
        /// <summary>Caches f per key (Tuple keys compare by value); f runs once per key.</summary>
        public static FSharpFunc<TKey, TValue> memoize<TKey, TValue>(FSharpFunc<TKey, TValue> f)
        {
            return new Memoized<TKey, TValue>(f);
        }

        [Serializable]
        sealed class Memoized<TKey, TValue> : FSharpFunc<TKey, TValue>
        {
            readonly FSharpFunc<TKey, TValue> f;
            /// <summary>
            /// There is one cache per memoized function. All reads and writes happen under
            /// lock(cache), so f also runs inside the lock and calls for other keys wait.
            /// </summary>
            readonly Dictionary<TKey, TValue> cache = new Dictionary<TKey, TValue>();

            internal Memoized(FSharpFunc<TKey, TValue> f) { this.f = f; }

            public override TValue Invoke(TKey key)
            {
                lock (cache)
                {
                    TValue v;
                    // f runs only for a key that is not yet cached; if it throws, nothing is
                    // stored and the next call retries. A null key makes the dictionary throw.
                    if (!cache.TryGetValue(key, out v)) cache[key] = v = f.Invoke(key);
                    return v;
                }
            }
        }

        /// <summary>CRC-32 of the UTF-8 text, as decimal digits.</summary>
        public static string computeCrc(string s)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                crc ^= b;
                // (uint)-(int)(crc & 1) is all ones when the low bit is set and zero otherwise, so
                // the polynomial is XORed in only then.
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            // Final inversion; invariant culture gives plain digits without padding, e.g. the
            // check input "123456789" yields "3421780262".
            return (~crc).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The repository name of a service type: "{type}-{crc}", also its data folder name.</summary>
        public static string getTableName(string typeName)
        {
            // Example: "123456789" gives "123456789-3421780262"; the same name always gives the
            // same result.
            return typeName + "-" + computeCrc(typeName);
        }

        /// <summary>"Type" is the type's full name; the assembly's Key=Value parts follow, Version in three parts.</summary>
        public static Dictionary<string, string> parseAssemblyQualifiedName(string aqn)
        {
            string[] parts = aqn.Split(',').Select(p => p.Trim()).ToArray();
            var info = new Dictionary<string, string> { { "Type", parts[0] } };
            foreach (string[] kv in parts.Skip(2).Select(p => p.Split('=')).Where(kv => kv.Length == 2)) info[kv[0]] = kv[1];
            // A Version value without a dot makes LastIndexOf return -1, and Substring then
            // throws.
            if (info.ContainsKey("Version")) info["Version"] = info["Version"].Substring(0, info["Version"].LastIndexOf('.'));
            return info;
        }

        public static string serialize<T>(T obj)
        {
            using (var w = new StringWriter())
            {
                // StringWriter reports UTF-16, so the written declaration says utf-16.
                new XmlSerializer(typeof(T)).Serialize(w, obj);
                return w.ToString();
            }
        }

        public static T deserialize<T>(string xml)
        {
            using (var r = new StringReader(xml)) return (T)new XmlSerializer(typeof(T)).Deserialize(r);
        }

        public static void stringToFile(string path, string content)
        {
            File.WriteAllText(path, content);
        }

        /// <summary>The XML indented, declared in the given encoding.</summary>
        public static string xmlPrettyPrint(Encoding enc, string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            using (var ms = new MemoryStream())
            {
                using (var w = XmlWriter.Create(ms, new XmlWriterSettings { Indent = true, Encoding = enc })) doc.Save(w);
                // TrimStart drops the byte-order mark that the writer emits for encodings that
                // have one, such as Encoding.UTF8.
                return enc.GetString(ms.ToArray()).TrimStart('\uFEFF');
            }
        }

        public static readonly FSharpFunc<string, string> xmlPrettyPrintUTF8 =
            FSharpFunc<string, string>.FromConverter(xml => xmlPrettyPrint(Encoding.UTF8, xml));

        public static readonly FSharpFunc<string, DateTime> toDateTime =
            FSharpFunc<string, DateTime>.FromConverter(s => DateTime.Parse(s, CultureInfo.InvariantCulture));

        public static readonly FSharpFunc<string, DateTime> toLicenseDateTime = toDateTime;

        /// <summary>Whether the message text holds a SOAP Fault element.</summary>
        public static bool isSoapFault(string msg)
        {
            // Matches <Fault or a prefixed <p:Fault followed by whitespace, '/' or '>', so
            // <FaultCode> does not match; a match anywhere in the text counts.
            return Regex.IsMatch(msg, @"<(\w+:)?Fault[\s/>]");
        }

        /// <summary>The first IPv4 address of this machine.</summary>
        public static string getmachineIP()
        {
            // First throws InvalidOperationException when no IPv4 address is found.
            return Dns.GetHostAddresses(Dns.GetHostName()).First(a => a.AddressFamily == AddressFamily.InterNetwork).ToString();
        }
    }
}
