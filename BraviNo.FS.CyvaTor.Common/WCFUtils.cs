using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Text;
using System.Xml;
using Microsoft.FSharp.Core;

namespace BraviNo.FS.CyvaTor.Common
{
    public static class WCFUtils
    {
        /// <summary>
        /// Runs op on a fresh channel of factory, then closes the channel (aborts it when the call failed) and
        /// releases the factory. The factory is aborted, not closed: under Mono its Close leaves a completed
        /// TransactionScope on the calling thread, which then fails the thread's next SQLite connection.
        /// </summary>
        public static TResult execProxy<TChannel, TResult>(FSharpFunc<TChannel, TResult> op, ChannelFactory<TChannel> factory)
        {
            ICommunicationObject comm = null;
            try
            {
                TChannel channel = factory.CreateChannel();
                comm = channel as ICommunicationObject;
                TResult result = op.Invoke(channel);
                if (comm != null) comm.Close();
                return result;
            }
            catch
            {
                if (comm != null) comm.Abort();
                throw;
            }
            finally
            {
                factory.Abort();
            }
        }

        /// <summary>
        /// The binding of every admin endpoint and client, a new one on each read (one per endpoint). Admin calls
        /// return whole arrays (logs, service details), and HostService waits for a worker to start (about a
        /// minute), so sizes and the send timeout are generous. Off Windows, where Mono's named-pipe transport
        /// cannot carry these calls, the net.pipe stand-in of stubs/ is used.
        /// </summary>
        public static Binding netnamedPipeBinding
        {
            get
            {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    return new Stubs.NetPipeOverTcpBinding { SendTimeout = TimeSpan.FromMinutes(5) };
                var b = new NetNamedPipeBinding
                {
                    MaxReceivedMessageSize = int.MaxValue,
                    MaxBufferSize = int.MaxValue,
                    SendTimeout = TimeSpan.FromMinutes(5)
                };
                XmlDictionaryReaderQuotas.Max.CopyTo(b.ReaderQuotas);
                return b;
            }
        }

        /// <summary>The metadata behaviour for a host at url; HTTP(S) hosts also answer metadata GETs.</summary>
        public static ServiceMetadataBehavior metadataBehavior(string url)
        {
            string scheme = new Uri(url).Scheme;
            // Off Windows the net.pipe endpoints of the host (its mex endpoint too) move onto the stand-in.
            var smb = Environment.OSVersion.Platform == PlatformID.Win32NT ? new ServiceMetadataBehavior() : new Stubs.NetPipeMetadataBehavior();
            smb.HttpGetEnabled = scheme == Uri.UriSchemeHttp;
            smb.HttpsGetEnabled = scheme == Uri.UriSchemeHttps;
            return smb;
        }

        // IMetadataExchange endpoints, one per transport; a fresh one on each read, since an endpoint belongs to one host.
        public static ServiceEndpoint mexHttpEndpoint
        {
            get { return new ServiceMetadataEndpoint(MetadataExchangeBindings.CreateMexHttpBinding(), null); }
        }

        public static ServiceEndpoint mexHttpsEndpoint
        {
            get { return new ServiceMetadataEndpoint(MetadataExchangeBindings.CreateMexHttpsBinding(), null); }
        }

        public static ServiceEndpoint mexTcpEndpoint
        {
            get { return new ServiceMetadataEndpoint(MetadataExchangeBindings.CreateMexTcpBinding(), null); }
        }

        public static ServiceEndpoint mexNamedPipeEndpoint
        {
            get { return new ServiceMetadataEndpoint(MetadataExchangeBindings.CreateMexNamedPipeBinding(), null); }
        }

        /// <summary>Whether the type (a service class or contract) has [WebGet]/[WebInvoke] operations: it gets a WebServiceHost.</summary>
        public static bool isRESTService(Type t)
        {
            return new[] { t }.Concat(t.GetInterfaces())
                .SelectMany(x => x.GetMethods())
                .Any(m => m.IsDefined(typeof(WebGetAttribute), true) || m.IsDefined(typeof(WebInvokeAttribute), true));
        }

        /// <summary>The type filter of the folder scan: service contract interfaces.</summary>
        public static bool wcfServiceFilter(Type t)
        {
            return t.IsInterface && t.IsDefined(typeof(ServiceContractAttribute), false);
        }

        /// <summary>
        /// The message as XML text, or None when it cannot be read. Reading consumes a message, so m is replaced
        /// by an unread copy.
        /// </summary>
        public static FSharpOption<string> getMessageAsString(ref Message m)
        {
            if (m == null) return null;
            try
            {
                MessageBuffer buffer = m.CreateBufferedCopy(int.MaxValue);
                m = buffer.CreateMessage();
                var sb = new StringBuilder();
                using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    buffer.CreateMessage().WriteMessage(w);
                }
                return FSharpOption<string>.Some(sb.ToString());
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// (method name, action) of a message: the last segment of the SOAP action; for a message without one
        /// (REST), the last segment of the To path and "HTTPMETHOD path". kind names an unidentifiable message.
        /// </summary>
        public static Tuple<string, string> getMethodFromMessage(MessageHeaders h, MessageProperties p, string kind)
        {
            string action = h.Action;
            if (string.IsNullOrEmpty(action))
            {
                string path = h.To != null ? h.To.AbsolutePath : "";
                object http;
                action = p != null && p.TryGetValue(HttpRequestMessageProperty.Name, out http) && http is HttpRequestMessageProperty
                    ? ((HttpRequestMessageProperty)http).Method + " " + path
                    : path;
                action = action.TrimEnd('/');
            }
            string name = action.Substring(action.LastIndexOfAny(new[] { '/', ' ' }) + 1);
            return Tuple.Create(name.Length > 0 ? name : kind, action);
        }
    }
}
