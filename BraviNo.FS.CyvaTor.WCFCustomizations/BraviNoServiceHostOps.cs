/*
 * Builds, opens and closes WCF service hosts through F# closure objects, picking a REST host or a
 * plain service host for a service type. createWcfHost asks WCFUtils whether the type is REST. The
 * REST path checks for three starter kit DLLs beside the executable and, if all exist, tries to
 * load WebServiceHost2 by reflection, falling back to WebServiceHost. The other path reads the
 * application config file and returns a BraviNoServiceHost. openServiceHost and closeServiceHost
 * run Open or Close through doHostAction, and the remaining closures attach Faulted handlers,
 * adapt curried F# callbacks to EventHandler delegates, and replace a faulted host with a freshly
 * opened one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web;
using System.Xml;
using System.ServiceModel.Channels;
using Microsoft.FSharp.Collections;
using System.IO;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.DataAccess;

namespace BraviNo.FS
{
 namespace CyvaTor
 {
  namespace WCFCustomizations
  {
   [CompilationMapping(SourceConstructFlags.Module)]
   public static class BraviNoServiceHostOps
   {
    /// <summary>
    /// Runs the action and reports (succeeded, host, error); on success the error slot is null,
    /// which F# reads as None. On any exception the host is aborted before returning, so the caller
    /// gets back a host that cannot be opened again and must build a new one to retry.
    /// </summary>
    internal static Tuple<bool, ServiceHost, FSharpOption<Exception>> doHostAction(ServiceHost host, FSharpFunc<ServiceHost, Unit> action)
    {
     try
     { action.Invoke(host);
      return new Tuple <bool, ServiceHost, FSharpOption<Exception>>(true, host, null);
     }
     catch (Exception e)
     { host.Abort();
      return new Tuple <bool, ServiceHost, FSharpOption<Exception>>(false, host, FSharpOption<Exception>.Some(e));
     }
    }

    /// <summary>
    /// If Open throws, the result is (false, host, Some e) with the host already aborted.
    /// </summary>
    public static Tuple<bool, ServiceHost, FSharpOption<Exception>> openServiceHost(ServiceHost host)
    { return doHostAction(host, new OpenHostAction());
    }

    public static Tuple<bool, ServiceHost, FSharpOption<Exception>> closeServiceHost(ServiceHost host)
    { return doHostAction(host, new CloseHostAction());
    }

    internal static FSharpFunc<T, bool> CreateServiceContractMatch<T>()
    { return new ServiceContractMatch<T>();
    }

    /// <summary>
    /// Requires at least one interface of the service type to carry exactly one
    /// ServiceContractAttribute, inherited attributes included; otherwise it throws before the
    /// builder runs. The matching interfaces are only counted, and the builder receives the service
    /// type itself.
    /// </summary>
    internal static THost createServiceHost<THost>(Type svcTypeToHost, FSharpFunc<Type, THost> fHostBuilder)
    { Type[] typeArray;
      typeArray = ArrayModule.Choose<Type, Type>(new ServiceContractInterfaceChooser(), svcTypeToHost.GetInterfaces());
      if (typeArray.Length <= 0)
      { throw new Exception(svcTypeToHost.FullName + " is not a WCF (or REST) Service");
      }
      return fHostBuilder.Invoke(svcTypeToHost);
    }

    internal static FSharpFunc<T, bool> CreateServiceContractAttributeMatch<T>()
    { return new ServiceContractAttributeMatch<T>();
    }
 
    /// <summary>
    /// Uses the same contract-interface test as createServiceHost, then looks up base addresses for
    /// the type in the application config file.
    /// </summary>
    public static ServiceHost createWcfServiceHost(Type svcTypeToHost)
    {  FSharpOption<XmlDocument> doc;
       Type[] typeArray;
       XmlNode[] nArray;
       Uri[] baseUriArray;
       int i;
       string baseXp;
       typeArray = ArrayModule.Choose<Type, Type>(new ServiceContractInterfaceChooserUntyped(), svcTypeToHost.GetInterfaces());
       if (typeArray.Length > 0)
       { doc = Utils.tryParseXml(File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile));
         if (doc != null)
         { baseXp = Config.WCFConfig.serviceBaseAddrXpath(svcTypeToHost.FullName);
           // SelectNodes results are collected into an array and any null entries are dropped.
           nArray = ArrayModule.Filter<XmlNode>(new NonNullXmlNodeFilter(), SeqModule.ToArray(new XmlNodeSequenceGenerator(doc, baseXp)));
           baseUriArray = new Uri[nArray.Length];
           for (i=0; i < nArray.Length; i++)
              { baseUriArray[i] = new Uri(nArray[i].InnerText);
              }
           return new BraviNoServiceHost(false, svcTypeToHost);
         }
         else
           return new BraviNoServiceHost(false, svcTypeToHost);
       }
       else
       { throw new Exception(svcTypeToHost.FullName + " is not a WCF (or REST) Service");
       }  
 }

    /// <summary>
    /// Returns None both when the kit is absent and when any loading step throws, so callers only
    /// need to test for None.
    /// </summary>
    internal static FSharpOption<WebServiceHost> TryCreateRestStarterKitHost(bool isRestStarterKitPresent, Type svcType, Unit unitVar0)
    {

               if (isRestStarterKitPresent)
              { FSharpOption<WebServiceHost> starterKitHost;
                try
                 { var webDllPath = Path.Combine(Utils.exePath, "Microsoft.ServiceModel.Web.dll");
                   // The assembly is loaded from the executable's directory, the same place
                   // DllExistsCheck looked.
                   var webAssembly = System.Reflection.Assembly.LoadFrom(webDllPath);
                   // GetType returns null for an unknown type name, which makes CreateInstance
                   // throw; the catch below turns that into None.
                   Type webServiceHost2Type = webAssembly.GetType("Microsoft.ServiceModel.Web.WebServiceHost2");
                   // The argument list (svcType, false) selects a constructor taking a Type and a
                   // bool.
                   object obj = System.Activator.CreateInstance(webServiceHost2Type, svcType, false);
                   // The cast throws if the created object is not a WebServiceHost, which the
                   // catch also maps to None.
                   WebServiceHost webServiceHost2 = (WebServiceHost) obj;
                   if (webServiceHost2 != null)
                     starterKitHost = FSharpOption<WebServiceHost>.Some(webServiceHost2);
                   else
                     starterKitHost = null;
                 }
                 catch (Exception)
                 {  starterKitHost = null;
                 }
                return starterKitHost;
               }   
              else
               return null;
 
    }
 
  public static ServiceHost createRESTHost(Type svcTypeToHost)
  { bool isRestStarterKitPresent;
    FSharpList<string> starterKitAssemblyList;
    starterKitAssemblyList = FSharpList<string>.Cons("Microsoft.Http.dll",
                       FSharpList<string>.Cons("Microsoft.Http.Extensions.dll",
                        FSharpList<string>.Cons("Microsoft.ServiceModel.Web.dll", FSharpList<string>.Empty)));
    // Reduce with AND is true only when every DLL exists, e.g. [true; true; false] gives false.
    // Reduce throws on an empty list, but this list always has three names.
    isRestStarterKitPresent = ListModule.Reduce<bool>(new BoolAndOperator(),
                             ListModule.Map<string, bool>(new DllExistsCheck(), starterKitAssemblyList));
    return createServiceHost<WebServiceHost>(svcTypeToHost, new RestHostFactory(isRestStarterKitPresent));
  }

 
  /// <summary>
  /// Entry point used by both restart handlers, so whatever it returns for a service type is what a
  /// restarted host becomes.
  /// </summary>
  public static ServiceHost createWcfHost(Type svcTypeToHost) 
  { 
    // Off Windows, the stand-in completes what Mono lacks to apply the service's config (stubs/).
    Stubs.ServiceModelConfig.Use();
    if (WCFUtils.isRESTService(svcTypeToHost))
     { Logger.logDebug("Creating REST Host for " + svcTypeToHost.FullName);
      return createRESTHost(svcTypeToHost);
     }
    else
     { Logger.logDebug("Creating ServiceHost  for " + svcTypeToHost.FullName);
       return createWcfServiceHost(svcTypeToHost);
     }
    
  }

    [Serializable]
    internal class OpenHostAction : FSharpFunc<ServiceHost, Unit>
    { internal OpenHostAction()
      { }
      /// <summary>
      /// Returning null produces the F# unit value.
      /// </summary>
      public override Unit Invoke(ServiceHost host)
      { host.Open();
        return null;
      }
    }

    [Serializable]
    internal class CloseHostAction : FSharpFunc<ServiceHost, Unit>
    { internal CloseHostAction()
      { }
      public override Unit Invoke(ServiceHost host)
      { host.Close();
        return null;
      }
    }

    [Serializable]
    internal class ServiceContractMatch<T> : FSharpFunc<T, bool>
    { internal ServiceContractMatch()
      { }
      /// <summary>
      /// A type test, so a null attribute gives false.
      /// </summary>
      public override bool Invoke(T objAttr)
      { return objAttr is ServiceContractAttribute;
      }
    }

    [Serializable]
    internal class ServiceContractInterfaceChooser : FSharpFunc<Type, FSharpOption<Type>>
    { internal ServiceContractInterfaceChooser()
      { }
      /// <summary>
      /// Keeps the interface only if exactly one ServiceContractAttribute is found; None makes
      /// ArrayModule.Choose drop it.
      /// </summary>
      public override FSharpOption<Type> Invoke(Type intrface)
      { object[] attributes = intrface.GetCustomAttributes(true);
        object[] contractAttributes = ArrayModule.Filter<object>(CreateServiceContractMatch<object>(), attributes);
        if (contractAttributes.Length == 1)
          return FSharpOption<Type>.Some(intrface);
        return null;
      }
    }

    [Serializable]
    internal class ServiceContractAttributeMatch<T> : FSharpFunc<T, bool>
    { internal ServiceContractAttributeMatch()
      { }
      public override bool Invoke(T objAttr)
      { return objAttr is ServiceContractAttribute;
      }
    }

    [Serializable]
    internal class ServiceContractInterfaceChooserUntyped : FSharpFunc<Type, FSharpOption<Type>>
    { internal ServiceContractInterfaceChooserUntyped()
      { }
      public override FSharpOption<Type> Invoke(Type intrface)
      { object[] attributes = intrface.GetCustomAttributes(true);
        object[] contractAttributes = ArrayModule.Filter<object>(CreateServiceContractAttributeMatch<object>(), attributes);
        if (contractAttributes.Length == 1)
          return FSharpOption<Type>.Some(intrface);
        return null;
      }
    }

    [Serializable]
    internal class NonNullXmlNodeFilter : FSharpFunc<XmlNode, bool>
    { internal NonNullXmlNodeFilter()
      { }
      /// <summary>
      /// Used to drop null entries from the SelectNodes results before each node's text is read.
      /// </summary>
      public override bool Invoke(XmlNode node)
      { return node != null;
      }
    }

    /// <summary>
    /// A lazy sequence: SelectNodes runs each time it is enumerated. doc.Value throws on None, so
    /// it is only built after the null check on the parsed document.
    /// </summary>
    internal sealed class XmlNodeSequenceGenerator : IEnumerable<XmlNode>
    { public FSharpOption<XmlDocument> doc;
      public string baseXp;
      public XmlNodeSequenceGenerator(FSharpOption<XmlDocument> doc, string baseXp)
      { this.doc = doc;
        this.baseXp = baseXp;
      }
      public IEnumerator<XmlNode> GetEnumerator()
      { foreach (XmlNode node in doc.Value.SelectNodes(baseXp))
          yield return node;
      }
      IEnumerator IEnumerable.GetEnumerator()
      { return GetEnumerator();
      }
    }

    [Serializable]
    internal class BoolAndOperator : OptimizedClosures.FSharpFunc<bool, bool, bool>
    { internal BoolAndOperator()
      { }
      /// <summary>
      /// Plain AND: (true, x) returns x, (false, anything) returns false.
      /// </summary>
      public override bool Invoke(bool first, bool second)
      { if (first)
          return second;
        return false;
      }
    }

    [Serializable]
    internal class DllExistsCheck : FSharpFunc<string, bool>
    { internal DllExistsCheck()
      { }
      /// <summary>
      /// Checks the file beside the executable, not the current directory.
      /// </summary>
      public override bool Invoke(string dll)
      { return File.Exists(Path.Combine(Utils.exePath, dll));
      }
    }

    [Serializable]
    internal class RestHostFactory : FSharpFunc<Type, WebServiceHost>
    { public bool isRestStarterKitPresent;
      internal RestHostFactory(bool isRestStarterKitPresent)
      { this.isRestStarterKitPresent = isRestStarterKitPresent;
      }
      /// <summary>
      /// Without the starter kit host it builds a WebServiceHost with an empty base address array.
      /// </summary>
      public override WebServiceHost Invoke(Type svcType)
      { FSharpOption<WebServiceHost> starterKitHost = TryCreateRestStarterKitHost(isRestStarterKitPresent, svcType, null);
        if (starterKitHost == null)
        { Logger.logInfo("Using WebServiceHost");
          return new WebServiceHost(svcType, new Uri[0]);
        }
        Logger.logInfo("Using REST Starter Kit WebServiceHost2");
        return starterKitHost.Value;
      }
    }

    internal class ChannelFaultedSubscriber : FSharpFunc<EventHandler, Unit>
    { public  IChannelListener eventTarget;
      internal ChannelFaultedSubscriber(IChannelListener eventTarget)
      { this.eventTarget = eventTarget;
      }
      
      
      /// <summary>
      /// Adds the delegate to the listener's Faulted event; detaching with the unsubscriber needs
      /// the same delegate instance, since -= removes only a matching delegate.
      /// </summary>
      public override Unit Invoke(EventHandler eventDelegate)
      { eventTarget.Faulted += eventDelegate;

        return null;
      }
    }


    internal class ChannelFaultedUnsubscriber : FSharpFunc<EventHandler, Unit>
    { public IChannelListener eventTarget;
      internal ChannelFaultedUnsubscriber(IChannelListener eventTarget)
      { this.eventTarget = eventTarget;
      }
      public override Unit Invoke(EventHandler eventDelegate)
      { eventTarget.Faulted -= eventDelegate;
        return null;
      }
    }

    /// <summary>
    /// Holds a curried F# callback taking sender then event args, so it can be invoked in the shape
    /// of an EventHandler.
    /// </summary>
    [Serializable]
    internal sealed class EventHandlerBridge
    {
      public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;
      public EventHandlerBridge(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> fsf)
      { this.callback = fsf;
      }

      /// <summary>
      /// InvokeFast applies the curried callback to both arguments in one call instead of two
      /// partial applications.
      /// </summary>
      internal void Invoke(object sender, EventArgs e)
      { FSharpFunc<object, EventArgs>.InvokeFast<Unit>(callback, sender, e);
         
         
      }
    }

    [Serializable]
    internal class EventHandlerBridgeFactory : FSharpFunc<FSharpFunc<Object, FSharpFunc<EventArgs,Unit>>, EventHandler>
    {
      internal EventHandlerBridgeFactory()
      { }
      /// <summary>
      /// Each call returns a new lambda capturing the callback, so unsubscribing must use the same
      /// returned delegate, not one made by a second call.
      /// </summary>
      public override EventHandler Invoke(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
      {  
         return (object sender, EventArgs e) => 
            {  FSharpFunc<Object, EventArgs>.InvokeFast<Unit>(callback, sender, e);
            };


      }
    }

    internal sealed class ServiceHostRecycler
    {
      /// <summary>
      /// The host currently being managed; it is replaced on every restart.
      /// </summary>
      public ServiceHost host;
      public ServiceHostRecycler(ServiceHost theHost)
      { this.host = theHost;
      }
      /// <summary>
      /// Restarts the host when a fault is raised. The faulted host is aborted, and as an aborted
      /// communication object cannot be opened again, a new host of the same service type is
      /// built and opened. If Open throws, the exception propagates to whoever raised the event.
      /// </summary>
      internal void Invoke(object sender, EventArgs e)
      { 
        IChannelListener channel;
        channel = (IChannelListener)sender;
        { host.Abort();
          // The service type is read from the aborted host's description before the field is
          // overwritten with the new host.
          host = createWcfHost(host.Description.ServiceType);
          host.Open();
        }
      }
    }



    internal class ServiceHostFaultSubscriber : FSharpFunc<EventHandler, Unit>
    {
      public ServiceHost host;
      internal ServiceHostFaultSubscriber(ServiceHost theHost)
      { host = theHost;
      }

      /// <summary>
      /// Attaches the delegate to this host's Faulted event only; hosts built later by a restart
      /// are separate objects.
      /// </summary>
      public override Unit Invoke(EventHandler eventDelegate)
      { host.Faulted += eventDelegate;

        return null;
      }
    }
    internal class ServiceHostFaultUnsubscriber : FSharpFunc<EventHandler, Unit>
    { public ServiceHost host;
      internal ServiceHostFaultUnsubscriber(ServiceHost theHost)
      { host = theHost;
      }
      /// <summary>
      /// Removes only a delegate equal to one previously added; an unknown delegate leaves the
      /// event unchanged.
      /// </summary>
      public override Unit Invoke(EventHandler eventDelegate)
      { host.Faulted -= eventDelegate;
        return null;
      }
    }



    [Serializable]
    internal sealed class EventHandlerAdapter
    { public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;
      public EventHandlerAdapter(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> fsf)
      { this.callback = fsf;
      }

      /// <summary>
      /// Calls the curried callback with sender and event args, the same way as EventHandlerBridge.
      /// </summary>
      internal void Invoke(object sender, EventArgs e)
      { FSharpFunc<object, EventArgs>.InvokeFast<Unit>(callback, sender, e);
       
      }
    }



    [Serializable]
    internal class EventHandlerAdapterFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<EventArgs, Unit>>, EventHandler>
    { internal EventHandlerAdapterFactory()
      { }
      /// <summary>
      /// Each call wraps the callback in a new EventHandler delegate.
      /// </summary>
      public override EventHandler Invoke(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
      { return (object sender, EventArgs e) => 
        {
          FSharpFunc<object, EventArgs>.InvokeFast<Unit>(callback, sender, e); 
        };

      }
    }
    /// <summary>
    /// Receives only the event arguments, so it does not depend on which object raised the fault.
    /// </summary>
    internal class ServiceHostRestartHandler : FSharpFunc<EventArgs, Unit>
    { public ServiceHost host;
      internal ServiceHostRestartHandler(ServiceHost theHost)
      { host = theHost;
      }
      /// <summary>
      /// Abort, then a new host of the same service type is opened, as in ServiceHostRecycler. If
      /// Open throws, the exception goes to the event raiser.
      /// </summary>
      public override Unit Invoke(EventArgs eventArg )
      { host.Abort();
        // The field now points to the new host, so a later invocation aborts and replaces that
        // one.
        host = createWcfHost(host.Description.ServiceType);
        host.Open();
        return null;
      }
    }
   }
  }
 }
}
