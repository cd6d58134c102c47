// Stand-in for the Windows named-pipe WCF transport (NetNamedPipeBinding), chosen off Windows only:
// Mono's named-pipe transport has no duplex session channel and refuses a machine name as host.
// This binding carries net.pipe:// traffic for this machine over loopback TCP with Mono's own net.tcp
// transport (security None): each net.pipe address gets its own port on 127.0.0.1, derived from its
// path (host ignored, case-insensitive), so a client in another process finds the server. Messages
// keep the net.pipe address as their To header, so WCF's address filtering works as before.
// Mono gives the endpoints of one ServiceHost that share one Binding object a single listener (the first
// endpoint's port), so give each endpoint its own instance.
using System;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Stubs
{
    public class NetPipeOverTcpBinding : Binding
    {
        public override string Scheme => "net.pipe";

        public override BindingElementCollection CreateBindingElements()
        {
            // Admin replies (logs, service details) outgrow WCF's 64 KB default, as on Windows.
            var tcp = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue };
            System.Xml.XmlDictionaryReaderQuotas.Max.CopyTo(tcp.ReaderQuotas);
            var elements = tcp.CreateBindingElements();
            elements.Remove<TcpTransportBindingElement>();
            elements.Add(new PipeOverTcpTransportBindingElement { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue });
            return elements;
        }

        // Mono 6.8 keeps runtime data that the generic code of WCF's hosts needs (generic-sharing templates) from the
        // first AppDomain that opens a host and frees it when that domain is unloaded; the next host, in another
        // domain, then crashes the process (SIGSEGV, or "implement me" at class.c:2060). A process that unloads domains
        // with hosts in them (the worker's reload) opens one host of its own first, in its own domain, on a thread of
        // its own: Mono's Open leaves a completed TransactionScope on the thread that calls it. Mono's dispatcher loop
        // misses a Close that comes before the loop has started and then waits the whole close timeout (a minute),
        // so the host is closed within a second; past it Mono aborts the listener.
        public static void OpenHostOnce(Type service, Type contract)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) return;
            var host = new ServiceHost(service, new Uri("net.pipe://localhost/" + Guid.NewGuid()));
            host.AddServiceEndpoint(contract, new NetPipeOverTcpBinding(), "");
            var t = new System.Threading.Thread(() => { host.Open(); host.Close(TimeSpan.FromSeconds(1)); });
            t.Start();
            t.Join();
        }

        // net.pipe://anyhost/Some/Path -> net.tcp://127.0.0.1:{port}/some/path, port in 10000..32767 (below
        // the ephemeral ranges of Linux and macOS) from an FNV-1a hash of the lower-cased path.
        public static Uri ToTcp(Uri pipeAddress)
        {
            var path = pipeAddress.GetComponents(UriComponents.Path, UriFormat.Unescaped).Trim('/').ToLowerInvariant();
            uint hash = 2166136261;
            foreach (var c in path) hash = (hash ^ c) * 16777619;
            return new Uri("net.tcp://127.0.0.1:" + (10000 + hash % 22768) + "/" + Uri.EscapeUriString(path));
        }
    }

    class PipeOverTcpTransportBindingElement : TcpTransportBindingElement
    {
        public PipeOverTcpTransportBindingElement() { }
        PipeOverTcpTransportBindingElement(PipeOverTcpTransportBindingElement other) : base(other) { }
        public override BindingElement Clone() => new PipeOverTcpTransportBindingElement(this);

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            var uri = context.ListenUriBaseAddress;
            if (!string.IsNullOrEmpty(context.ListenUriRelativeAddress))
                uri = new Uri(uri.AbsoluteUri.TrimEnd('/') + "/" + context.ListenUriRelativeAddress.TrimStart('/'));
            context.ListenUriBaseAddress = NetPipeOverTcpBinding.ToTcp(uri);
            context.ListenUriRelativeAddress = "";
            return new Listener<TChannel>(base.BuildChannelListener<TChannel>(context));
        }

        // Mono's net.tcp listener can miss the wake-up for a client that connects while its accept loop
        // starts to wait (the client then waits for an answer until the next one connects). This listener
        // accepts on its own socket and hands each connection to Mono's server channel of the inner one.
        class Listener<TChannel> : ChannelListenerBase<TChannel> where TChannel : class, IChannel
        {
            readonly IChannelListener<TChannel> inner;
            readonly System.Collections.Concurrent.BlockingCollection<TcpClient> accepted = new System.Collections.Concurrent.BlockingCollection<TcpClient>();
            readonly Func<TimeSpan, TChannel> accept;
            // Mono's server channel type and the channel settings of the inner listener, found once.
            readonly Type channelType;
            readonly object info;
            TcpListener socket;

            public Listener(IChannelListener<TChannel> inner)
            {
                this.inner = inner;
                accept = OnAcceptChannel;
                channelType = inner.GetType().Assembly.GetType("System.ServiceModel.Channels.NetTcp.TcpDuplexSessionChannel");
                info = inner.GetType().GetField("info", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(inner);
            }
            public override Uri Uri => inner.Uri;
            public override T GetProperty<T>() => inner.GetProperty<T>();

            protected override void OnOpen(TimeSpan timeout)
            {
                socket = new TcpListener(System.Net.IPAddress.Loopback, inner.Uri.Port);
                socket.Start();
                var s = socket;
                new System.Threading.Thread(() =>
                {
                    try { while (true) accepted.Add(s.AcceptTcpClient()); }
                    catch (SocketException) { } catch (ObjectDisposedException) { } catch (InvalidOperationException) { }
                }) { IsBackground = true }.Start();
            }

            protected override TChannel OnAcceptChannel(TimeSpan timeout)
            {
                TcpClient client;
                if (!accepted.TryTake(out client, timeout > TimeSpan.FromDays(1) ? System.Threading.Timeout.InfiniteTimeSpan : timeout)) return null;
                return (TChannel)Activator.CreateInstance(channelType, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null, new object[] { this, info, client }, null);
            }

            protected override IAsyncResult OnBeginAcceptChannel(TimeSpan timeout, AsyncCallback callback, object state) => accept.BeginInvoke(timeout, callback, state);
            protected override TChannel OnEndAcceptChannel(IAsyncResult result) => accept.EndInvoke(result);
            protected override bool OnWaitForChannel(TimeSpan timeout) => throw new NotSupportedException();
            protected override IAsyncResult OnBeginWaitForChannel(TimeSpan timeout, AsyncCallback callback, object state) => throw new NotSupportedException();
            protected override bool OnEndWaitForChannel(IAsyncResult result) => throw new NotSupportedException();
            protected override void OnClose(TimeSpan timeout) => OnAbort();
            protected override void OnAbort() { if (socket != null) socket.Stop(); accepted.CompleteAdding(); }
            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) { OnOpen(timeout); return new Done(state, callback); }
            protected override void OnEndOpen(IAsyncResult result) { }
            protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) { OnClose(timeout); return new Done(state, callback); }
            protected override void OnEndClose(IAsyncResult result) { }
        }

        class Done : IAsyncResult
        {
            public Done(object state, AsyncCallback callback) { AsyncState = state; if (callback != null) callback(this); }
            public object AsyncState { get; }
            public System.Threading.WaitHandle AsyncWaitHandle => new System.Threading.ManualResetEvent(true);
            public bool CompletedSynchronously => true;
            public bool IsCompleted => true;
        }

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
            => new Factory<TChannel>(base.BuildChannelFactory<TChannel>(context));

        // Hands each channel to the net.tcp factory with the mapped address as Via; the To stays net.pipe.
        class Factory<TChannel> : ChannelFactoryBase<TChannel>
        {
            readonly IChannelFactory<TChannel> inner;
            public Factory(IChannelFactory<TChannel> inner) { this.inner = inner; }
            public override T GetProperty<T>() => inner.GetProperty<T>();
            protected override TChannel OnCreateChannel(EndpointAddress address, Uri via)
            {
                try { return inner.CreateChannel(address, NetPipeOverTcpBinding.ToTcp(via ?? address.Uri)); }
                catch (SocketException e) { throw new EndpointNotFoundException("There was no endpoint listening at " + address.Uri + ".", e); }
            }
            protected override void OnOpen(TimeSpan timeout) => inner.Open(timeout);
            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) => inner.BeginOpen(timeout, callback, state);
            protected override void OnEndOpen(IAsyncResult result) => inner.EndOpen(result);
            protected override void OnClose(TimeSpan timeout) => inner.Close(timeout);
            protected override void OnAbort() => inner.Abort();
        }
    }

    // The metadata behaviour of a host whose endpoints use the net.pipe scheme: before the host opens it
    // moves every net.pipe endpoint that is not on the stand-in (the mex endpoint that
    // MetadataExchangeBindings.CreateMexNamedPipeBinding builds, which Mono refuses on a machine name)
    // onto NetPipeOverTcpBinding; otherwise it is Mono's ServiceMetadataBehavior.
    public class NetPipeMetadataBehavior : ServiceMetadataBehavior, IServiceBehavior
    {
        static readonly System.Reflection.InterfaceMapping map = typeof(ServiceMetadataBehavior).GetInterfaceMap(typeof(IServiceBehavior));

        void Base(string name, params object[] args)
            => map.TargetMethods[Array.FindIndex(map.InterfaceMethods, m => m.Name == name)].Invoke(this, args);

        void IServiceBehavior.Validate(ServiceDescription description, ServiceHostBase host)
        {
            foreach (var ep in description.Endpoints)
                if (ep.Binding.Scheme == "net.pipe" && !(ep.Binding is NetPipeOverTcpBinding)) ep.Binding = new NetPipeOverTcpBinding();
            Base("Validate", description, host);
        }

        void IServiceBehavior.AddBindingParameters(ServiceDescription description, ServiceHostBase host,
            System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
            => Base("AddBindingParameters", description, host, endpoints, parameters);

        void IServiceBehavior.ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
            => Base("ApplyDispatchBehavior", description, host);
    }
}
