/*
 * Builds WCF service hosts for dynamically hosted services and reports their lifecycle.
 * CreateServiceHost makes a default host, passes it through each plugin entry with ExecutePlugins,
 * then has WireHostEvents attach handlers that write heartbeats to the current-services table and
 * pulse a shared wait handle. PluginXmlLoader and PluginHostLoader fold an entry's XML and its
 * plugins over a host, recording each load result in a HostCollection. The static constructor sets
 * HostCollection's shared event handle and lazy instance before any HostingOps method runs. The
 * remaining classes are small function objects that filter assemblies and types, build EndPoint,
 * ServiceDetails and PluginStatus records, and update service rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Config;
using BraviNo.FS.CyvaTor.Plugins;
using System.Reflection;
using BraviNo.FS.CyvaTor.Common;
using System.Xml;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using BraviNo.FS.CyvaTor.WCFCustomizations;
using BraviNo.FS.CyvaTor.Interfaces;
using BraviNo.FS.CyvaTor.DynamicHosting;
using System.Diagnostics;

namespace Bootstrap
{
  /// <summary>
  /// Holds the host-building steps and the nested function and event-adapter classes. These classes
  /// are handed to F# collection, lazy and event helpers in place of lambdas.
  /// </summary>
  internal static class HostingOps
  {
    /// <summary>
    /// Writes one heartbeat row for the host. Example: a host whose service type FullName is
    /// 'Demo.Orders' at path 'svc/a' writes the row keyed by 'Demo.Orders' and 'svc/a'. Every
    /// lifecycle handler below calls this on the thread that raised the event. There is no
    /// try/catch, so a failure in getInstance or in the table call escapes into WCF's event
    /// raising. The Unit argument is ignored.
    /// </summary>
    internal static void UpdateHostHeartbeat(System.ServiceModel.ServiceHost host, string path,
                              Microsoft.FSharp.Core.Unit unitVar0)
    {
      // The table accessor is obtained again on every heartbeat from the provider and connection
      // string in the shared hosting context.
      var tbl = BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable.CurrentServiceTableOps.getInstance.Invoke(new System.Tuple<string, string>(ServiceHostingContext.Instance.DbProvider.Value, ServiceHostingContext.Instance.TSqlConstring.Value));
      // The row is identified by the service type's full name together with path, and is stamped
      // with the local time from DateTime.Now. The host's current CommunicationState is converted
      // into a HostState value. The result is not used.
      tbl.UpdateServiceHeartbeat<BraviNo.FS.CyvaTor.Entities.HostState>(host.Description.ServiceType.FullName, path, StateOps.convertCommState(host.State), DateTime.Now);
    }
    /// <summary>
    /// Releases whatever waits on the shared event after a host finishes opening, closing or
    /// faulting. The handle is opened fresh for each signal and closed right after, so this process
    /// keeps no handle between calls. The Unit argument is ignored.
    /// </summary>
    internal static void SignalServiceHostEvent(Microsoft.FSharp.Core.Unit unitVar0)
    {
      // Filled through the ref argument, and read only after TryOpenExisting has returned true.
      EventWaitHandle event_wait_handle = null;
      // The named handle may not exist yet, for example when no listener has created it. In that
      // case nothing is signalled and no error is raised.
      if (HostCollection.serviceHostEventHandle.TryOpenExisting(ref event_wait_handle))
        {
          event_wait_handle.Set();
          // Closing drops only this process's reference. The Set already made still applies to the
          // event object while other handles to it remain open.
          event_wait_handle.Close();
        }
    }
    /// <summary>
    /// Subscribes a handler to each of the five lifecycle events and returns the same host so the
    /// call can be chained. Closed, Faulted and Opened also signal the shared event. Closing and
    /// Opening only update the heartbeat.
    /// </summary>
    internal static System.ServiceModel.ServiceHost WireHostEvents(System.ServiceModel.ServiceHost host,
                                                         string path)
    {
      // CreateEvent pairs three parts: a subscriber that adds a delegate to the host event, an
      // unsubscriber that removes it, and a factory that wraps an F# callback. AddHandler goes
      // straight through the subscriber, so each handler is attached directly to the ServiceHost
      // event and the factory is not used on this path.
      IEvent<EventHandler,EventArgs> closed =
         Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler,EventArgs>(new ClosedSubscriber(host),
                                                                                                   new ClosedUnsubscriber(host),
                                                                                                   new ClosedEventFactory());
      // The handler object keeps host and path. Its Invoke ignores the sender and uses the kept
      // host, so the heartbeat always describes the host wired here.
      closed.AddHandler(new System.EventHandler(new ClosedHandler(host, path).Invoke));
      // Closing gets a heartbeat-only handler, which records the host while it is still shutting
      // down.
      IEvent<EventHandler,EventArgs> closing =
         Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler,EventArgs>(new ClosingSubscriber(host),
                                                                                                   new ClosingUnsubscriber(host),
                                                                                                   new ClosingEventFactory());
      closing.AddHandler(new System.EventHandler(new ClosingHandler(host, path).Invoke));
      // Faulted gets the same signal-then-heartbeat handler as Closed, so listeners are woken when
      // a host faults as well as when it closes normally.
      IEvent<EventHandler,EventArgs> faulted =
         Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler,EventArgs>(new FaultedSubscriber(host),
                                                                                                   new FaultedUnsubscriber(host),
                                                                                                   new FaultedEventFactory());
      faulted.AddHandler(new System.EventHandler(new FaultedHandler(host, path).Invoke));
      // Opened gets the signal-then-heartbeat handler, so a waiter learns the host is up as soon
      // as opening completes.
      IEvent<EventHandler,EventArgs> opened =
         Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler,EventArgs>(new OpenedSubscriber(host),
                                                                                                   new OpenedUnsubscriber(host),
                                                                                                   new OpenedEventFactory());
      opened.AddHandler(new System.EventHandler(new OpenedHandler(host, path).Invoke));
      // Opening, like Closing, only writes a heartbeat. The shared event therefore fires once per
      // completed transition, not at its start.
      IEvent<EventHandler,EventArgs> opening =
         Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<EventHandler,EventArgs>(new OpeningSubscriber(host),
                                                                                                   new OpeningUnsubscriber(host),
                                                                                                   new OpeningEventFactory());
      opening.AddHandler(new System.EventHandler(new OpeningHandler(host, path).Invoke));
      // Nothing here removes handlers. Wiring the same host twice attaches every handler twice and
      // writes each heartbeat twice.
      return host;
    }
    /// <summary>
    /// Chains the service's plugin entries over one host and returns the host left after the last
    /// entry. Each entry is a string paired with its plugin XML elements. It goes to
    /// HostCollection.ExecutePlugin together with the group, the service type's full name,
    /// ctx.Version and the path. Example: with two entries, where the first returns a new host H1
    /// and the second only customises it, the result is H1. The Unit argument is ignored.
    /// </summary>
    internal static System.ServiceModel.ServiceHost ExecutePlugins(BraviNo.FS.CyvaTor.Entities.ServiceContext ctx,
                                                         string groupName,
                                                         string path,
                                                         System.Tuple<string, System.Xml.XmlElement[]>[] plugins,
                                                         System.Type svcType,
                                                         System.ServiceModel.ServiceHost defaultHost,
                                                         Microsoft.FSharp.Core.Unit unitVar0)
    {
      // result carries the current host from one entry to the next.
      System.ServiceModel.ServiceHost result = defaultHost;
      for(int i = 0; i < plugins.Length; i = i + 1)
        {
          System.Tuple<string, System.Xml.XmlElement[]> plug = plugins[i];
          // The identity arguments are the same for every entry. Only the incoming host and the
          // entry change between iterations.
          Microsoft.FSharp.Core.FSharpOption<System.ServiceModel.ServiceHost> newHost =
             HostCollection.Instance.ExecutePlugin(groupName,
                                                   svcType.FullName,
                                                   ctx.Version,
                                                   path,
                                                   result,
                                                   plug);
          // Each plugin entry is run against the host returned by the entry before it, starting
          // from defaultHost, so the entries chain as the plugins within one entry do.
          // GetValue throws when ExecutePlugin returns None, so a None from any entry aborts host
          // creation. With an empty plugins array the loop never runs and defaultHost is returned
          // unchanged.
          result = Microsoft.FSharp.Core.OptionModule.GetValue<System.ServiceModel.ServiceHost>(newHost);
        }
      return result;
    }
    /// <summary>
    /// Builds one service's host from its type, group, path and plugin entries, and returns it
    /// without calling Open. The Opening and Opened handlers therefore run only when the host is
    /// opened later. An exception from createWcfHost or from ExecutePlugins leaves no host wired.
    /// </summary>
    internal static System.ServiceModel.ServiceHost CreateServiceHost(BraviNo.FS.CyvaTor.Entities.ServiceContext ctx,
                                                         string groupName,
                                                         string path,
                                                         System.Tuple<string, System.Xml.XmlElement[]>[] plugins,
                                                         System.Type svcType,
                                                         Microsoft.FSharp.Core.Unit unitVar0)
    {
      // Builds the default WCF host first. Plugins may then replace or customise it, and events
      // are wired only on the final host, so a host that was replaced receives no handlers.
      System.ServiceModel.ServiceHost defaultHost = BraviNoServiceHostOps.createWcfHost(svcType);
      // A null Unit argument stands for F#'s unit value.
      System.ServiceModel.ServiceHost host = ExecutePlugins(ctx, groupName, path, plugins, svcType, defaultHost, null);
      // WireHostEvents returns its argument, so this is the same host that ExecutePlugins
      // produced.
      return WireHostEvents(host, path);
    }
    /// <summary>
    /// The event handle is set before the lazy collection is created, so a HostCollection built
    /// later already finds it.
    /// </summary>
    static HostingOps()
    {
      // ServiceHostEventHandleOps.instance is stored in a static field of HostCollection, which
      // SignalServiceHostEvent reads on every signal.
      HostCollection.serviceHostEventHandle = ServiceHostEventHandleOps.instance;
      // Lazy creation: the HostCollection constructor does not run until the instance is first
      // read.
      HostCollection._instance = LazyExtensions.Create<HostCollection>(new HostCollectionFactory());
    }
    /// <summary>
    /// Factory passed to LazyExtensions.Create. Each call builds a new HostCollection, and the lazy
    /// wrapper makes that call when the instance is first needed.
    /// </summary>
    [System.Serializable]
    internal sealed class HostCollectionFactory : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, HostCollection>
    {
      internal HostCollectionFactory()
      {
      }
      public override HostCollection Invoke(Microsoft.FSharp.Core.Unit unitVar0)
      {
        return new HostCollection();
      }
    }
    /// <summary>
    /// Predicate over loaded assemblies that is true for candidates outside the listed prefixes.
    /// StartsWith here is case-sensitive and each prefix ends with its dot where shown, so
    /// 'System.Core, ...' is rejected while an assembly named 'SystemTools' passes. Because
    /// &amp;&amp; short-circuits, a later prefix is tested only if every earlier check passed.
    /// </summary>
    [System.Serializable]
    internal sealed class AssemblyFilter : Microsoft.FSharp.Core.FSharpFunc<System.Reflection.Assembly, bool>
    {
      internal AssemblyFilter()
      {
      }
      public override bool Invoke(System.Reflection.Assembly asm)
      {
        // Keeps only assemblies that have a file on disk and whose full name starts with none of
        // the listed framework, library or in-house prefixes. Dynamic assemblies, whose Location
        // is empty, are therefore excluded.
        return (((((((((File.Exists(asm.Location) && !asm.FullName.StartsWith("System.")) && !asm.FullName.StartsWith("Microsoft.Practices.EnterpriseLibrary")) && !asm.FullName.StartsWith("mscorlib")) && !asm.FullName.StartsWith("FSharp.Core")) && !asm.FullName.StartsWith("SMDiagnostics")) && !asm.FullName.StartsWith("wcfhost.")) && !asm.FullName.StartsWith("ICSharpCode.")) && !asm.FullName.StartsWith("BraviNo.FS")) && !asm.FullName.StartsWith("BraviNo.CS"));
      }
    }
    /// <summary>
    /// Predicate that is true for class types, delegates included. Interfaces, structs and enums
    /// return false.
    /// </summary>
    [System.Serializable]
    internal sealed class ClassTypeFilter : Microsoft.FSharp.Core.FSharpFunc<System.Type, bool>
    {
      internal ClassTypeFilter()
      {
      }
      public override bool Invoke(System.Type t)
        {
          // Null types are filtered out before IsClass is read, to avoid a null dereference.
          if (!Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<System.Type>(t, null))
            {
              return t.IsClass;
            }
          return false;
        }
    }
    /// <summary>
    /// Maps an assembly to every type it defines, whether public or not, nested types included.
    /// </summary>
    [System.Serializable]
    internal sealed class AssemblyTypeLister : Microsoft.FSharp.Core.FSharpFunc<System.Reflection.Assembly, System.Type[]>
    {
      internal AssemblyTypeLister()
      {
      }
      public override System.Type[] Invoke(System.Reflection.Assembly a)
        {
          // GetTypes throws ReflectionTypeLoadException when any type in the assembly fails to
          // load.
          return a.GetTypes();
        }
    }
    /// <summary>
    /// Fold step that appends one string followed by Environment.NewLine and returns the same
    /// builder, so a fold threads a single StringBuilder. Example: folding "a" then "b" into an
    /// empty builder gives "a", newline, "b", newline.
    /// </summary>
    [System.Serializable]
    internal sealed class LineAppender : OptimizedClosures.FSharpFunc<StringBuilder,string,StringBuilder>
    {
      internal LineAppender()
      {
      }
      public override StringBuilder Invoke(StringBuilder sb, string s)
      {
        return sb.AppendLine(s);
      }
    }
    /// <summary>
    /// Fold step that applies one configured plugin to the host carried so far. The fields fix the
    /// service identity used for the IMatchedService and the config file name recorded with each
    /// load result. Every plugin in one XML element shares a single instance.
    /// </summary>
    [System.Serializable]
    internal sealed class PluginHostLoader : OptimizedClosures.FSharpFunc<FSharpOption<System.ServiceModel.ServiceHost>,BraviNo.FS.CyvaTor.Config.PluginBase,FSharpOption<System.ServiceModel.ServiceHost>>
    {
      /// <summary>
      /// Collection gets at least one AddPluginInstance record for every enabled plugin, whether it
      /// loaded or failed.
      /// </summary>
      public HostCollection Collection;
      public string group;
      public string svcType;
      public string svcVersion;
      public string path;
      /// <summary>
      /// file goes only into AddPluginInstance records. path goes only into
      /// MatchedServiceOps.create.
      /// </summary>
      public string file;
      internal PluginHostLoader(HostCollection collection, string group, string svcType, string svcVersion, string path, string file)
      {
        this.Collection = collection;
        this.group = group;
        this.svcType = svcType;
        this.svcVersion = svcVersion;
        this.path = path;
        this.file = file;
      }
      /// <summary>
      /// For an enabled plugin there are three outcomes: the plugin's own new host, the incoming
      /// host after customisation, or the incoming host untouched after a logged failure. Example:
      /// with theHost None and a plugin whose CreateHost returns null, the null check throws, the
      /// catch logs it and None is returned. None therefore comes out only when None went in.
      /// </summary>
      public override FSharpOption<System.ServiceModel.ServiceHost> Invoke(FSharpOption<System.ServiceModel.ServiceHost> theHost, BraviNo.FS.CyvaTor.Config.PluginBase plugbase)
        {
          // IsEnabled is checked before any loading, so a disabled plugin's type is never resolved
          // and its Setup never runs.
          if (plugbase.IsEnabled)
            {
              FSharpOption<System.ServiceModel.ServiceHost> result;
              try
                {
                  // Type.GetType returns null for a name it cannot resolve.
                  // Activator.CreateInstance then throws, and the catch below handles it.
                  Type t = Type.GetType(plugbase.AssemblyQualifiedName);
                  // CreateInstance needs a public parameterless constructor. UnboxGeneric throws
                  // InvalidCastException when the type does not implement IServiceHostPlugin. Both
                  // failures land in the catch.
                  BraviNo.FS.CyvaTor.Plugins.IServiceHostPlugin obj =
                     (Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<BraviNo.FS.CyvaTor.Plugins.IServiceHostPlugin>(Activator.CreateInstance(t)));
                  IMatchedService matched =
                     MatchedServiceOps.create(this.group, this.svcType, this.svcVersion, this.path);
                  // Setup runs before CreateHost, so the plugin knows the matched service and its
                  // settings when it builds or customises a host.
                  obj.Setup(matched, plugbase.ConfigurationSettings.ToNameValueCollection());
                  // The plugin is recorded as loaded before CreateHost and AddCustomBehavior run.
                  // If either of them throws, the catch records the same plugin again with the
                  // exception, which replaces the loaded entry (one entry per plugin type).
                  this.Collection.AddPluginInstance(plugbase, Microsoft.FSharp.Core.FSharpOption<BraviNo.FS.CyvaTor.Plugins.IServiceHostPlugin>.Some(obj), this.file, this.svcType, null);
                  // A non-null return replaces the incoming host in the chain. The incoming host
                  // is neither closed nor disposed here.
                  System.ServiceModel.ServiceHost host = obj.CreateHost();
                  if (!Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<System.ServiceModel.ServiceHost>(host, null))
                    {
                      // Behaviours are added to the new host only. Whatever earlier plugins put on
                      // the incoming host does not carry over.
                      obj.AddCustomBehavior(host);
                      result = Microsoft.FSharp.Core.FSharpOption<System.ServiceModel.ServiceHost>.Some(host);
                    }
                  else
                    {
                      // Reached only when the plugin's CreateHost returned null, meaning the
                      // plugin wants to customise the incoming host instead of replacing it. That
                      // needs an incoming host, so None or a null value is thrown here and handled
                      // by the catch below.
                      if (theHost == null || Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<System.ServiceModel.ServiceHost>(theHost.Value, null))
                        {
                          // This exception exists only to reach the catch below, which logs it as
                          // a loading error and passes the incoming option on.
                          throw new System.Exception("Service host cannot be null");
                        }
                      // The incoming host is changed in place, and the same option object is
                      // passed on.
                      obj.AddCustomBehavior(theHost.Value);
                      result = theHost;
                    }
                }
              catch (System.Exception ex)
                {
                  // Any failure, including a bad type name, a failed cast, a Setup error or the
                  // null-host check, is logged as a warning. The host that came in is passed on
                  // unchanged, so one broken plugin does not stop the chain.
                  BraviNo.FS.CyvaTor.DataAccess.Logger.logWarn(String.Format("Plugin;{0}, Desc:{1}, Loading error: {2} ", plugbase.PluginInfo.Name, plugbase.PluginInfo.Description, ex.Message));
                  // The failure is recorded with None for the instance and the full exception. The
                  // warning above holds only ex.Message.
                  this.Collection.AddPluginInstance(plugbase, null, this.file, this.svcType, Microsoft.FSharp.Core.FSharpOption<System.Exception>.Some(ex));
                  result = theHost;
                }
              // The returned option is the only state carried to the next plugin. The load results
              // live in Collection.
              return result;
            }
          // Disabled plugins are skipped without being recorded, so they never show up in the load
          // status.
          return theHost;
        }
    }
    /// <summary>
    /// Fold step over the XML elements of one plugin entry. PluginHostLoader logs and absorbs
    /// per-plugin errors, but a deserialisation failure here is not caught and escapes the fold.
    /// </summary>
    [System.Serializable]
    internal sealed class PluginXmlLoader : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<Microsoft.FSharp.Core.FSharpOption<System.ServiceModel.ServiceHost>, System.Xml.XmlElement, Microsoft.FSharp.Core.FSharpOption<System.ServiceModel.ServiceHost>>
    {
      public HostCollection Collection;
      public string group;
      public string svcType;
      public string svcVersion;
      public string path;
      public string file;
      /// <summary>
      /// Holds the same six values as PluginHostLoader and hands them on unchanged.
      /// </summary>
      internal PluginXmlLoader(HostCollection collection, string group, string svcType, string svcVersion, string path, string file)
      {
        this.Collection = collection;
        this.group = group;
        this.svcType = svcType;
        this.svcVersion = svcVersion;
        this.path = path;
        this.file = file;
      }
      public override Microsoft.FSharp.Core.FSharpOption<System.ServiceModel.ServiceHost> Invoke(Microsoft.FSharp.Core.FSharpOption<System.ServiceModel.ServiceHost> svcHost, System.Xml.XmlElement pluginXml)
        {
          // The whole element, including its outer tag, is deserialized as a Plugins document.
          BraviNo.FS.CyvaTor.Config.Plugins plugs = Utils.deserialize<BraviNo.FS.CyvaTor.Config.Plugins>(pluginXml.OuterXml);
          // Cast is lazy, so an item that is not a PluginBase throws during the fold. A null
          // ServiceHostPlugins throws at once.
          IEnumerable<BraviNo.FS.CyvaTor.Config.PluginBase> pluginBases = System.Linq.Enumerable.Cast<BraviNo.FS.CyvaTor.Config.PluginBase>(plugs.ServiceHostPlugins);
          // One loader serves every plugin in this element, so all of them share the same identity
          // and file values.
          Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpOption<System.ServiceModel.ServiceHost>, Microsoft.FSharp.Core.FSharpFunc<BraviNo.FS.CyvaTor.Config.PluginBase, Microsoft.FSharp.Core.FSharpOption<System.ServiceModel.ServiceHost>>> loader =
             new PluginHostLoader(this.Collection, this.group, this.svcType, this.svcVersion, this.path, this.file);
          // Folds the plugins of one XML element in document order. Each enabled plugin receives
          // the host produced by the one before it, so a later plugin can replace or customise an
          // earlier plugin's host.
          return SeqModule.Fold<BraviNo.FS.CyvaTor.Config.PluginBase, Microsoft.FSharp.Core.FSharpOption<System.ServiceModel.ServiceHost>>(loader, svcHost, pluginBases);
        }
    }
    /// <summary>
    /// Reshapes a four-part plugin record into the (file, plugin config, error) triple that
    /// PluginStatusFactory reads, dropping the plugin instance.
    /// </summary>
    [System.Serializable]
    internal sealed class PluginResultTupler : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Microsoft.FSharp.Core.FSharpOption<BraviNo.FS.CyvaTor.Plugins.IServiceHostPlugin>, BraviNo.FS.CyvaTor.Config.PluginBase, string, Microsoft.FSharp.Core.FSharpOption<System.Exception>>, System.Tuple<string, BraviNo.FS.CyvaTor.Config.PluginBase, Microsoft.FSharp.Core.FSharpOption<System.Exception>>>
    {
      internal PluginResultTupler()
      {
      }
      public override System.Tuple<string, BraviNo.FS.CyvaTor.Config.PluginBase, Microsoft.FSharp.Core.FSharpOption<System.Exception>> Invoke(System.Tuple<Microsoft.FSharp.Core.FSharpOption<BraviNo.FS.CyvaTor.Plugins.IServiceHostPlugin>, BraviNo.FS.CyvaTor.Config.PluginBase, string, Microsoft.FSharp.Core.FSharpOption<System.Exception>> tupledArg)
      {
        BraviNo.FS.CyvaTor.Config.PluginBase pbase = tupledArg.Item2;
        string file = tupledArg.Item3;
        Microsoft.FSharp.Core.FSharpOption<System.Exception> e = tupledArg.Item4;
        // Item1, the plugin instance option, is never read, so a loaded plugin and a failed one
        // produce triples of the same shape.
        return new System.Tuple<string, BraviNo.FS.CyvaTor.Config.PluginBase, Microsoft.FSharp.Core.FSharpOption<System.Exception>>(file, pbase, e);
      }
    }
    /// <summary>
    /// Turns one (file, plugin config, error) triple into a PluginStatus that carries the plugin's
    /// configured name and its enabled flag.
    /// </summary>
    [System.Serializable]
    internal sealed class PluginStatusFactory : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<string, BraviNo.FS.CyvaTor.Config.PluginBase, Microsoft.FSharp.Core.FSharpOption<System.Exception>>, BraviNo.FS.CyvaTor.Entities.PluginStatus>
    {
      internal PluginStatusFactory()
      {
      }
      public override BraviNo.FS.CyvaTor.Entities.PluginStatus Invoke(System.Tuple<string, BraviNo.FS.CyvaTor.Config.PluginBase, Microsoft.FSharp.Core.FSharpOption<System.Exception>> tupledArg)
      {
        string file = tupledArg.Item1;
        BraviNo.FS.CyvaTor.Config.PluginBase pbase = tupledArg.Item2;
        Microsoft.FSharp.Core.FSharpOption<System.Exception> error = tupledArg.Item3;
        // A null option here is F#'s None, meaning the plugin loaded without an error. The fourth
        // PluginStatus argument is true on both branches, and the two branches differ only in the
        // message text.
        if (error == null)
            {
              // An empty message marks a plugin that loaded without an error.
              return new BraviNo.FS.CyvaTor.Entities.PluginStatus(file, pbase.PluginInfo.Name, pbase.IsEnabled, true, "");
            }
          // ToString is used rather than Message, so the status text holds the exception type,
          // message and stack trace, which is more than the logged warning.
          return new BraviNo.FS.CyvaTor.Entities.PluginStatus(file, pbase.PluginInfo.Name, pbase.IsEnabled, true, error.Value.ToString());
      }
    }
    /// <summary>
    /// Builds the ServiceDetails record for one host artifact. It draws on the artifact's own
    /// fields, the endpoints passed with it, the host's namespace and state, and the plugin records
    /// in Collection.
    /// </summary>
    [System.Serializable]
    internal sealed class ServiceDetailsBuilder : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<BraviNo.FS.CyvaTor.Interfaces.IHostArtifact, BraviNo.FS.CyvaTor.Entities.EndPoint[]>, BraviNo.FS.CyvaTor.Entities.ServiceDetails>
    {
      /// <summary>
      /// Collection is the source of plugin records for every details object this builder makes.
      /// </summary>
      public HostCollection Collection;
      internal ServiceDetailsBuilder(HostCollection collection)
      {
        this.Collection = collection;
      }
      public override BraviNo.FS.CyvaTor.Entities.ServiceDetails Invoke(System.Tuple<BraviNo.FS.CyvaTor.Interfaces.IHostArtifact, BraviNo.FS.CyvaTor.Entities.EndPoint[]> tupledArg)
      {
        BraviNo.FS.CyvaTor.Interfaces.IHostArtifact art = tupledArg.Item1;
        // ends is taken as given and is not checked against the host's own endpoints.
        // GetAllLoadedPlugins is read on each call, so the statuses reflect the plugins loaded at
        // that moment.
        BraviNo.FS.CyvaTor.Entities.EndPoint[] ends = tupledArg.Item2;
        // Every service's details carry the full list of plugins loaded in this collection, not
        // only the plugins applied to this service.
        BraviNo.FS.CyvaTor.Entities.PluginStatus[] pluginStatuses =
           Microsoft.FSharp.Collections.SeqModule.ToArray<BraviNo.FS.CyvaTor.Entities.PluginStatus>(Microsoft.FSharp.Collections.SeqModule.Map<System.Tuple<string, BraviNo.FS.CyvaTor.Config.PluginBase, Microsoft.FSharp.Core.FSharpOption<System.Exception>>, BraviNo.FS.CyvaTor.Entities.PluginStatus>(new PluginStatusFactory(), this.Collection.GetAllLoadedPlugins()));
        // Reads ServiceHost.Value, which assumes the artifact holds a host. Process id and
        // credentials describe the current hosting process.
        return new BraviNo.FS.CyvaTor.Entities.ServiceDetails(art.ServiceHost.Value.Description.Namespace, art.GroupName, ends, StateOps.convertCommState(art.ServiceHost.Value.State), art.Path, art.Contract, art.ServiceName, art.ServiceAssemblyQualifiedName, art.ServiceVersion, art.ConfigFullPath, "", "", art.CreatedDate, Process.GetCurrentProcess().Id, new BraviNo.FS.CyvaTor.Entities.ProcessCredentials(art.HostProcessIdentity.Username, art.HostProcessIdentity.Password, art.HostProcessIdentity.Domain), pluginStatuses);
      }
    }
    /// <summary>
    /// Converts an endpoint's contract operations into OperationDesc records carrying the name and
    /// the initiating, terminating and one-way flags. Endpoint is read only when the sequence is
    /// enumerated, and read again on each enumeration.
    /// </summary>
    internal sealed class OperationDescSequence :
         System.Collections.Generic.IEnumerable<BraviNo.FS.CyvaTor.Entities.OperationDesc>
    {
      public System.ServiceModel.Description.ServiceEndpoint Endpoint;
      public OperationDescSequence(System.ServiceModel.Description.ServiceEndpoint endpoint)
        {
          this.Endpoint = endpoint;
        }
      public System.Collections.Generic.IEnumerator<BraviNo.FS.CyvaTor.Entities.OperationDesc> GetEnumerator()
        {
          // Yields one entry per contract operation, lazily, in the order the contract description
          // lists them.
          foreach (System.ServiceModel.Description.OperationDescription operation in Endpoint.Contract.Operations)
            {
              // The flags are taken as they stand when enumeration reaches each operation.
              yield return new BraviNo.FS.CyvaTor.Entities.OperationDesc(operation.Name, operation.IsInitiating, operation.IsTerminating, operation.IsOneWay);
            }
        }
      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
          return GetEnumerator();
        }
    }
    /// <summary>
    /// Converts each WCF endpoint into an EndPoint record holding its name, binding name, contract
    /// type full name, address URI text and operation array. Nothing is read until enumeration
    /// starts.
    /// </summary>
    internal sealed class EndPointSequence :
         System.Collections.Generic.IEnumerable<BraviNo.FS.CyvaTor.Entities.EndPoint>
    {
      public System.ServiceModel.Description.ServiceEndpointCollection ends;
      public EndPointSequence(System.ServiceModel.Description.ServiceEndpointCollection ends)
        {
          this.ends = ends;
        }
      public System.Collections.Generic.IEnumerator<BraviNo.FS.CyvaTor.Entities.EndPoint> GetEnumerator()
        {
          // Walks the collection itself rather than a snapshot, in its stored order.
          foreach (System.ServiceModel.Description.ServiceEndpoint endpoint in ends)
            {
              // Reads Binding, Contract and Address on every endpoint, so each endpoint must have
              // all three set. Operations are materialised into an array at this point.
              yield return
                 new BraviNo.FS.CyvaTor.Entities.EndPoint(endpoint.Name, endpoint.Binding.Name, endpoint.Contract.ContractType.FullName, endpoint.Address.Uri.ToString(), Microsoft.FSharp.Collections.SeqModule.ToArray<BraviNo.FS.CyvaTor.Entities.OperationDesc>(new OperationDescSequence(endpoint)));
            }
        }
      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
          return GetEnumerator();
        }
    }
    /// <summary>
    /// Forces the lazy EndPointSequence into an array, so every conversion, and any exception from
    /// one endpoint, happens inside this call.
    /// </summary>
    [System.Serializable]
    internal sealed class EndPointArrayConverter : Microsoft.FSharp.Core.FSharpFunc<System.ServiceModel.Description.ServiceEndpointCollection, BraviNo.FS.CyvaTor.Entities.EndPoint[]>
    {
      internal EndPointArrayConverter()
      {
      }
      public override BraviNo.FS.CyvaTor.Entities.EndPoint[] Invoke(System.ServiceModel.Description.ServiceEndpointCollection ends)
        {
          return Microsoft.FSharp.Collections.SeqModule.ToArray<BraviNo.FS.CyvaTor.Entities.EndPoint>(new EndPointSequence(ends));
        }
    }
    /// <summary>
    /// Selects the endpoint collection of a service description, which is the input
    /// EndPointArrayConverter takes.
    /// </summary>
    [System.Serializable]
    internal sealed class EndpointCollectionSelector : Microsoft.FSharp.Core.FSharpFunc<System.ServiceModel.Description.ServiceDescription, System.ServiceModel.Description.ServiceEndpointCollection>
    {
      internal EndpointCollectionSelector()
      {
      }
      public override System.ServiceModel.Description.ServiceEndpointCollection Invoke(System.ServiceModel.Description.ServiceDescription desc)
        {
          return desc.Endpoints;
        }
    }
    /// <summary>
    /// Reads the description of the artifact's host. ServiceHost is an F# option, so an artifact
    /// holding None throws on Value and must be left out before this runs. With
    /// EndpointCollectionSelector and EndPointArrayConverter it forms a chain from artifact to
    /// EndPoint array.
    /// </summary>
    [System.Serializable]
    internal sealed class ServiceDescriptionSelector : Microsoft.FSharp.Core.FSharpFunc<BraviNo.FS.CyvaTor.Interfaces.IHostArtifact, System.ServiceModel.Description.ServiceDescription>
    {
      internal ServiceDescriptionSelector()
      {
      }
      public override System.ServiceModel.Description.ServiceDescription Invoke(BraviNo.FS.CyvaTor.Interfaces.IHostArtifact h)
        {
          return h.ServiceHost.Value.Description;
        }
    }
    /// <summary>
    /// Subscriber, unsubscriber and factory classes adapt a ServiceHost event into an F# IEvent.
    /// They add or remove the delegate on the captured host, and the same pattern repeats below for
    /// each lifecycle event.
    /// </summary>
    internal class ClosedSubscriber : Microsoft.FSharp.Core.FSharpFunc<System.EventHandler, Microsoft.FSharp.Core.Unit>
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.ServiceModel.ServiceHost host;
      internal ClosedSubscriber(System.ServiceModel.ServiceHost host)
      {
        this.host = host;
      }
      /// <summary>
      /// Unit is returned as null, which is F#'s representation of the unit value.
      /// </summary>
      public override Microsoft.FSharp.Core.Unit Invoke(System.EventHandler eventDelegate)
        {
          host.Closed += eventDelegate;
          return null;
        }
    }
    internal class ClosedUnsubscriber : Microsoft.FSharp.Core.FSharpFunc<System.EventHandler, Microsoft.FSharp.Core.Unit>
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.ServiceModel.ServiceHost host;
      internal ClosedUnsubscriber(System.ServiceModel.ServiceHost host)
      {
        this.host = host;
      }
      public override Microsoft.FSharp.Core.Unit Invoke(System.EventHandler eventDelegate)
        {
          host.Closed -= eventDelegate;
          return null;
        }
    }
    /// <summary>
    /// Wraps a curried F# callback as an EventHandler target. ClosedEventFactory builds one when
    /// the F# event is subscribed as an IObservable; AddHandler in WireHostEvents never creates
    /// one.
    /// </summary>
    [System.Serializable]
    internal sealed class ClosedEventForwarder
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback;
      public ClosedEventForwarder(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback)
        {
          this.callback = callback;
        }
      /// <summary>
      /// Forwards the sender and arguments to the curried F# callback.
      /// </summary>
      internal void Invoke(object sender, System.EventArgs e)
        {
          // InvokeFast applies sender and e in one call when the callback takes both together, and
          // otherwise applies them one at a time.
          Microsoft.FSharp.Core.FSharpFunc<object, System.EventArgs>.InvokeFast<Microsoft.FSharp.Core.Unit>(callback, sender, e);
        }
    }
    [System.Serializable]
    internal sealed class ClosedEventFactory : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>>, System.EventHandler>
    {
      internal ClosedEventFactory()
      {
      }
      public override System.EventHandler Invoke(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback)
        {
          return new System.EventHandler(new ClosedEventForwarder(callback).Invoke);
        }
    }
    /// <summary>
    /// Closed handler that holds the host and path it reports. The sender and event arguments are
    /// not used.
    /// </summary>
    internal sealed class ClosedHandler
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.ServiceModel.ServiceHost host;
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public string path;
      public ClosedHandler(System.ServiceModel.ServiceHost host, string path)
        {
          this.host = host;
          this.path = path;
        }
      internal void Invoke(object sender, System.EventArgs e)
        {
          // The signal is sent before the database write. A listener woken by it may read the row
          // before this heartbeat lands.
          HostingOps.SignalServiceHostEvent(null);
          HostingOps.UpdateHostHeartbeat(host, path, null);
        }
    }
    /// <summary>
    /// Adds a delegate to the host's Closing event. The matching unsubscriber and factory follow
    /// the Closed pattern.
    /// </summary>
    internal class ClosingSubscriber : Microsoft.FSharp.Core.FSharpFunc<System.EventHandler, Microsoft.FSharp.Core.Unit>
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.ServiceModel.ServiceHost host;
      internal ClosingSubscriber(System.ServiceModel.ServiceHost host)
      {
        this.host = host;
      }
      public override Microsoft.FSharp.Core.Unit Invoke(System.EventHandler eventDelegate)
      {
        host.Closing += eventDelegate;
        return null;
      }
    }
    internal class ClosingUnsubscriber : Microsoft.FSharp.Core.FSharpFunc<System.EventHandler, Microsoft.FSharp.Core.Unit>
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.ServiceModel.ServiceHost host;
      internal ClosingUnsubscriber(System.ServiceModel.ServiceHost host)
      {
        this.host = host;
      }
      public override Microsoft.FSharp.Core.Unit Invoke(System.EventHandler eventDelegate)
        {
          host.Closing -= eventDelegate;
          return null;
        }
    }
    [System.Serializable]
    internal sealed class ClosingEventForwarder
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback;
      public ClosingEventForwarder(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback)
        {
          this.callback = callback;
        }
      /// <summary>
      /// Forwards Closing's sender and arguments unchanged. Only the observable subscription path
      /// creates this forwarder.
      /// </summary>
      internal void Invoke(object sender, System.EventArgs e)
        {
          Microsoft.FSharp.Core.FSharpFunc<object, System.EventArgs>.InvokeFast<Microsoft.FSharp.Core.Unit>(callback, sender, e);
        }
    }
    [System.Serializable]
    internal class ClosingEventFactory : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>>, System.EventHandler>
    {
      internal ClosingEventFactory()
      {
      }
      public override System.EventHandler Invoke(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback)
        {
          return new System.EventHandler(new ClosingEventForwarder(callback).Invoke);
        }
    }
    /// <summary>
    /// Closing handler that writes only the heartbeat, reading host.State while the close is still
    /// in progress.
    /// </summary>
    internal sealed class ClosingHandler
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.ServiceModel.ServiceHost host;
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public string path;
      public ClosingHandler(System.ServiceModel.ServiceHost host, string path)
        {
          this.host = host;
          this.path = path;
        }
      internal void Invoke(object sender, System.EventArgs e)
        {
          HostingOps.UpdateHostHeartbeat(host, path, null);
        }
    }
    /// <summary>
    /// Adds a delegate to the host's Faulted event for the adapter built in WireHostEvents.
    /// </summary>
    internal class FaultedSubscriber : Microsoft.FSharp.Core.FSharpFunc<System.EventHandler, Microsoft.FSharp.Core.Unit>
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.ServiceModel.ServiceHost host;
      internal FaultedSubscriber(System.ServiceModel.ServiceHost host)
      {
        this.host = host;
      }
      public override Microsoft.FSharp.Core.Unit Invoke(System.EventHandler eventDelegate)
        {
          host.Faulted += eventDelegate;
          return null;
        }
    }
    internal class FaultedUnsubscriber : Microsoft.FSharp.Core.FSharpFunc<System.EventHandler, Microsoft.FSharp.Core.Unit>
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.ServiceModel.ServiceHost host;
      internal FaultedUnsubscriber(System.ServiceModel.ServiceHost host)
      {
        this.host = host;
      }
      public override Microsoft.FSharp.Core.Unit Invoke(System.EventHandler eventDelegate)
        {
          host.Faulted -= eventDelegate;
          return null;
        }
    }
    [System.Serializable]
    internal sealed class FaultedEventForwarder
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback;
      public FaultedEventForwarder(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback)
        {
          this.callback = callback;
        }
      internal void Invoke(object sender, System.EventArgs e)
        {
          Microsoft.FSharp.Core.FSharpFunc<object, System.EventArgs>.InvokeFast<Microsoft.FSharp.Core.Unit>(callback, sender, e);
        }
    }
    [System.Serializable]
    internal class FaultedEventFactory : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>>, System.EventHandler>
    {
      internal FaultedEventFactory()
      {
      }
      public override System.EventHandler Invoke(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback)
        {
          return new System.EventHandler(new FaultedEventForwarder(callback).Invoke);
        }
    }
    /// <summary>
    /// Faulted handler. Like ClosedHandler, it signals first and then writes the heartbeat, and
    /// ignores the sender and arguments.
    /// </summary>
    internal sealed class FaultedHandler
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.ServiceModel.ServiceHost host;
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public string path;
      public FaultedHandler(System.ServiceModel.ServiceHost host, string path)
        {
          this.host = host;
          this.path = path;
        }
      internal void Invoke(object sender, System.EventArgs e)
        {
          // Host state is read inside UpdateHostHeartbeat after the signal, so the row shows the
          // state at the time of the write.
          HostingOps.SignalServiceHostEvent(null);
          HostingOps.UpdateHostHeartbeat(host, path, null);
        }
    }
    /// <summary>
    /// Opened subscriber. Its add and remove act on the captured host, not on any sender.
    /// </summary>
    internal class OpenedSubscriber : Microsoft.FSharp.Core.FSharpFunc<System.EventHandler, Microsoft.FSharp.Core.Unit>
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.ServiceModel.ServiceHost host;
      internal OpenedSubscriber(System.ServiceModel.ServiceHost host)
      {
        this.host = host;
      }
      public override Microsoft.FSharp.Core.Unit Invoke(System.EventHandler eventDelegate)
        {
          host.Opened += eventDelegate;
          return null;
        }
    }
    internal class OpenedUnsubscriber : Microsoft.FSharp.Core.FSharpFunc<System.EventHandler, Microsoft.FSharp.Core.Unit>
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.ServiceModel.ServiceHost host;
      internal OpenedUnsubscriber(System.ServiceModel.ServiceHost host)
      {
        this.host = host;
      }
      public override Microsoft.FSharp.Core.Unit Invoke(System.EventHandler eventDelegate)
        {
          host.Opened -= eventDelegate;
          return null;
        }
    }
    [System.Serializable]
    internal sealed class OpenedEventForwarder
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback;
      public OpenedEventForwarder(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback)
        {
          this.callback = callback;
        }
      internal void Invoke(object sender, System.EventArgs e)
        {
          // Forwards Opened's sender and arguments unchanged to the F# callback.
          Microsoft.FSharp.Core.FSharpFunc<object, System.EventArgs>.InvokeFast<Microsoft.FSharp.Core.Unit>(callback, sender, e);
        }
    }
    [System.Serializable]
    internal class OpenedEventFactory : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>>, System.EventHandler>
    {
      internal OpenedEventFactory()
      {
      }
      public override System.EventHandler Invoke(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback)
      {
        return new System.EventHandler(new OpenedEventForwarder(callback).Invoke);
      }
    }
    /// <summary>
    /// Opened handler. The signal lets waiters react once the host has finished opening, and the
    /// heartbeat follows.
    /// </summary>
    internal sealed class OpenedHandler
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.ServiceModel.ServiceHost host;
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public string path;
      public OpenedHandler(System.ServiceModel.ServiceHost host, string path)
        {
          this.host = host;
          this.path = path;
        }
      internal void Invoke(object sender, System.EventArgs e)
        {
          HostingOps.SignalServiceHostEvent(null);
          HostingOps.UpdateHostHeartbeat(host, path, null);
        }
    }
    internal class OpeningSubscriber : Microsoft.FSharp.Core.FSharpFunc<System.EventHandler, Microsoft.FSharp.Core.Unit>
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.ServiceModel.ServiceHost host;
      internal OpeningSubscriber(System.ServiceModel.ServiceHost host)
      {
        this.host = host;
      }
      public override Microsoft.FSharp.Core.Unit Invoke(System.EventHandler eventDelegate)
        {
          host.Opening += eventDelegate;
          return null;
        }
    }
    internal class OpeningUnsubscriber : Microsoft.FSharp.Core.FSharpFunc<System.EventHandler, Microsoft.FSharp.Core.Unit>
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.ServiceModel.ServiceHost host;
      internal OpeningUnsubscriber(System.ServiceModel.ServiceHost host)
      {
        this.host = host;
      }
      public override Microsoft.FSharp.Core.Unit Invoke(System.EventHandler eventDelegate)
        {
          host.Opening -= eventDelegate;
          return null;
        }
    }
    [System.Serializable]
    internal sealed class OpeningEventForwarder
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback;
      public OpeningEventForwarder(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback)
        {
          this.callback = callback;
        }
      internal void Invoke(object sender, System.EventArgs e)
        {
          Microsoft.FSharp.Core.FSharpFunc<object, System.EventArgs>.InvokeFast<Microsoft.FSharp.Core.Unit>(callback, sender, e);
        }
    }
    [System.Serializable]
    internal class OpeningEventFactory : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>>, System.EventHandler>
    {
      internal OpeningEventFactory()
      {
      }
      public override System.EventHandler Invoke(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.EventArgs, Microsoft.FSharp.Core.Unit>> callback)
        {
          return new System.EventHandler(new OpeningEventForwarder(callback).Invoke);
        }
    }
    /// <summary>
    /// Opening handler. It writes a heartbeat only, so the row is updated before the host finishes
    /// opening.
    /// </summary>
    internal sealed class OpeningHandler
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.ServiceModel.ServiceHost host;
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public string path;
      public OpeningHandler(System.ServiceModel.ServiceHost host, string path)
        {
          this.host = host;
          this.path = path;
        }
      internal void Invoke(object sender, System.EventArgs e)
        {
          HostingOps.UpdateHostHeartbeat(host, path, null);
        }
    }
    /// <summary>
    /// Function from a message to UpdateService's int result. It is bound to one admin URL, table
    /// and service path, so it can be passed where a string-to-int function is expected.
    /// </summary>
    [System.Serializable]
    internal class HostedStatusUpdater : Microsoft.FSharp.Core.FSharpFunc<string, int>
    {
      public string adminHostUrl;
      public BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable.Table ServicesTable;
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public string ServicePath;
      /// <summary>
      /// servicePath is the row key for every update this object makes.
      /// </summary>
      internal HostedStatusUpdater(string adminHostUrl, BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable.Table servicesTable, string servicePath)
      {
        this.adminHostUrl = adminHostUrl;
        this.ServicesTable = servicesTable;
        this.ServicePath = servicePath;
      }
      public override int Invoke(string msg)
        {
          // Marks the service at ServicePath as Opened under the given admin host URL. The string
          // passed to Invoke is the last argument to UpdateService. Returns the result of
          // UpdateService.
          return ServicesTable.UpdateService<BraviNo.FS.CyvaTor.Entities.HostState>(adminHostUrl, BraviNo.FS.CyvaTor.Entities.HostState.Opened, ServicePath, "Service was hosted", msg);
        }
    }
    /// <summary>
    /// Same shape as HostedStatusUpdater but without a URL. It marks the bound path Closed.
    /// </summary>
    [System.Serializable]
    internal class ClosedStatusUpdater : Microsoft.FSharp.Core.FSharpFunc<string, int>
    {
      public BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable.Table ServicesTable;
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public string ServicePath;
      internal ClosedStatusUpdater(BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable.Table servicesTable, string servicePath)
      {
        this.ServicesTable = servicesTable;
        this.ServicePath = servicePath;
      }
      public override int Invoke(string msg)
        {
          // Marks the service as Closed with an empty URL and message. It is identical to
          // ClosedStatusRetryUpdater below.
          return ServicesTable.UpdateService<BraviNo.FS.CyvaTor.Entities.HostState>("", BraviNo.FS.CyvaTor.Entities.HostState.Closed, ServicePath, "", msg);
        }
    }
    /// <summary>
    /// Each Invoke makes exactly one UpdateService call. No retry loop runs inside this class.
    /// </summary>
    [System.Serializable]
    internal class ClosedStatusRetryUpdater : Microsoft.FSharp.Core.FSharpFunc<string, int>
    {
      public BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable.Table ServicesTable;
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public string ServicePath;
      internal ClosedStatusRetryUpdater(BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable.Table servicesTable, string servicePath)
      {
        this.ServicesTable = servicesTable;
        this.ServicePath = servicePath;
      }
      public override int Invoke(string msg)
        {
          return ServicesTable.UpdateService<BraviNo.FS.CyvaTor.Entities.HostState>("", BraviNo.FS.CyvaTor.Entities.HostState.Closed, ServicePath, "", msg);
        }
    }
  }
}
