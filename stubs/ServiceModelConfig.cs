// Stand-in for what Mono's WCF configuration lacks when it applies a service's config, chosen off Windows only:
// Mono applies no named netNamedPipeBinding or wsHttpBinding configuration (NotImplementedException), its
// named-pipe transport can't carry a config's net.pipe endpoint, and for a service without behaviorConfiguration
// it asks for a service behaviour named "" and refuses to open when the config has none. Once per AppDomain,
// before its first host reads the config, this edits the domain's loaded configuration: netNamedPipeBinding
// endpoints get the net.pipe stand-in (NetPipeOverTcpBinding), a named wsHttpBinding configuration is applied
// here, and an empty service behaviour named "" is added where the config has none.
using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace Stubs
{
    public static class ServiceModelConfig
    {
        static bool used;

        public static void Use()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT || used) return;
            used = true;
            var behaviors = (BehaviorsSection)ConfigurationManager.GetSection("system.serviceModel/behaviors");
            if (!behaviors.ServiceBehaviors.ContainsKey("")) behaviors.ServiceBehaviors.Add(new ServiceBehaviorElement(""));
            var bindings = (BindingsSection)ConfigurationManager.GetSection("system.serviceModel/bindings");
            // BindingsSection's collections are properties of a ConfigurationElement: its protected indexer sets them.
            var item = typeof(ConfigurationElement).GetProperty("Item", BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(object), new[] { typeof(string) }, null);
            item.SetValue(bindings, new Collection<NetNamedPipeBindingElement, NetPipeOverTcpBinding>(bindings.NetNamedPipeBinding.Bindings, (e, b) => { }), new object[] { "netNamedPipeBinding" });
            item.SetValue(bindings, new Collection<WSHttpBindingElement, WSHttpBinding>(bindings.WSHttpBinding.Bindings, ApplyWsHttp), new object[] { "wsHttpBinding" });
        }

        static void ApplyWsHttp(WSHttpBindingElement e, WSHttpBinding b)
        {
            b.MaxBufferPoolSize = e.MaxBufferPoolSize;
            b.MaxReceivedMessageSize = e.MaxReceivedMessageSize;
            // A quota left out of the config reads 0: the binding keeps its default.
            var q = e.ReaderQuotas;
            if (q.MaxArrayLength > 0) b.ReaderQuotas.MaxArrayLength = q.MaxArrayLength;
            if (q.MaxBytesPerRead > 0) b.ReaderQuotas.MaxBytesPerRead = q.MaxBytesPerRead;
            if (q.MaxDepth > 0) b.ReaderQuotas.MaxDepth = q.MaxDepth;
            if (q.MaxNameTableCharCount > 0) b.ReaderQuotas.MaxNameTableCharCount = q.MaxNameTableCharCount;
            if (q.MaxStringContentLength > 0) b.ReaderQuotas.MaxStringContentLength = q.MaxStringContentLength;
            b.Security.Mode = e.Security.Mode;
        }

        // A config's binding collection whose bindings are TBinding: a named configuration sets the timeouts, then apply the rest.
        class Collection<TElement, TBinding> : BindingCollectionElement where TElement : StandardBindingElement, new() where TBinding : Binding, new()
        {
            readonly StandardBindingElementCollection<TElement> configured;
            readonly Action<TElement, TBinding> apply;

            public Collection(StandardBindingElementCollection<TElement> configured, Action<TElement, TBinding> apply)
            {
                this.configured = configured;
                this.apply = apply;
            }

            public override Type BindingType => typeof(TBinding);
            public override ReadOnlyCollection<IBindingConfigurationElement> ConfiguredBindings
                => configured.Cast<TElement>().Select(e => (IBindingConfigurationElement)new Configured(e, apply)).ToList().AsReadOnly();
            public override bool ContainsKey(string name) => configured.ContainsKey(name);
            protected override Binding GetDefault() => new TBinding();
            protected override bool TryAdd(string name, Binding binding, System.Configuration.Configuration config) => false;

            class Configured : IBindingConfigurationElement
            {
                readonly TElement element;
                readonly Action<TElement, TBinding> apply;
                public Configured(TElement element, Action<TElement, TBinding> apply) { this.element = element; this.apply = apply; }
                public string Name => element.Name;
                public TimeSpan CloseTimeout => element.CloseTimeout;
                public TimeSpan OpenTimeout => element.OpenTimeout;
                public TimeSpan ReceiveTimeout => element.ReceiveTimeout;
                public TimeSpan SendTimeout => element.SendTimeout;
                public void ApplyConfiguration(Binding binding)
                {
                    binding.OpenTimeout = OpenTimeout;
                    binding.CloseTimeout = CloseTimeout;
                    binding.SendTimeout = SendTimeout;
                    binding.ReceiveTimeout = ReceiveTimeout;
                    apply(element, (TBinding)binding);
                }
            }
        }
    }
}
