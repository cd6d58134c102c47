/*
 * Helpers for finding and loading service and plugin types: loading assembly files, reading
 * service names from a configuration document, building name-and-version identity tuples,
 * deserializing a plugins section and checking that a plugin type implements a given interface.
 * Most failures come back as values (F# None options, or a false flag with a message) instead of
 * exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Config;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.DynamicHosting;

namespace Bootstrap
{
    internal static partial class ServiceDiscovery
    {
        internal static readonly string RemoteTypeLoaderFullName = typeof(RemoteTypeLoader).FullName;
        /// <summary>
        /// Only the file name is kept; the directory of the assembly holding RemoteTypeLoader is
        /// dropped.
        /// </summary>
        internal static readonly string LoaderAssemblyFileName = Path.GetFileName(typeof(RemoteTypeLoader).Assembly.Location);
        internal static int LoadCounter;

        /// <summary>
        /// Only FileLoadException becomes None, which is null for an F# option. Other load errors
        /// propagate to the caller. The Unit argument is ignored.
        /// </summary>
        internal static FSharpOption<Assembly> TryLoadAssembly(string assemblyFile, Unit unitVar0)
        {
            try
            {
                return FSharpOption<Assembly>.Some(Assembly.LoadFrom(assemblyFile));
            }
            catch (System.IO.FileLoadException)
            {
                return null;
            }
        }

        internal static Tuple<string, string, string> GetTypeIdentity(Type t)
        {
            var fullname = t.FullName;
            var assemblyQualifiedname = t.AssemblyQualifiedName;
            var fullVersion = t.Assembly.GetName().Version;
            return new Tuple<string, string, string>(fullname, assemblyQualifiedname, fullVersion.ToString().Substring(0, fullVersion.ToString().LastIndexOf(".")));
        }

        internal static XmlNode[] SelectServiceNodes(XmlDocument cfgDoc)
        {
            // The XPath ends in @name, so each node is the attribute whose Value is a service
            // name. No matching services gives an empty array.
            return cfgDoc.SelectNodes("/configuration/system.serviceModel/services/service/@name").Cast<XmlNode>().ToArray();
        }

        internal static Tuple<string, string, string>[] LoadRemoteAssemblies(RemoteTypeLoader loader, string path, Unit unitVar0)
        {
            Logger.logInfo("Loading assemblies (default load all). AppDomain:" + AppDomain.CurrentDomain.FriendlyName);
            // The WCF service filter is handed to the loader as an F# function to decide which
            // types count. The log names the current AppDomain.
            return loader.LoadAssemblies(path, FSharpFunc<Type, bool>.FromConverter(ty => WCFUtils.wcfServiceFilter(ty)));
        }

        internal static Tuple<string, string, string> GetTypeVersionIdentity(Type t)
        {
            var fullname = t.FullName;
            var assemblyQualifiedname = t.AssemblyQualifiedName;
            var fullVersion = t.Assembly.GetName().Version;
            // Same result as GetTypeIdentity.
            return new Tuple<string, string, string>(fullname, assemblyQualifiedname, fullVersion.ToString().Substring(0, fullVersion.ToString().LastIndexOf(".")));
        }

        internal static Tuple<FSharpOption<Plugins>, FSharpOption<Exception>> TryDeserializePlugins(XmlElement xmlElem)
        {
            try
            {
                // The element's outer XML, including its own tag, is deserialized.
                var plugins = Utils.deserialize<Plugins>(xmlElem.OuterXml);
                // Exactly one of the two options is Some.
                return new Tuple<FSharpOption<Plugins>, FSharpOption<Exception>>(FSharpOption<Plugins>.Some(plugins), null);
            }
            catch (Exception ex)
            {
                return new Tuple<FSharpOption<Plugins>, FSharpOption<Exception>>(null, FSharpOption<Exception>.Some(ex));
            }
        }

        internal static Tuple<bool, string, FSharpOption<PluginBase>> CheckPluginInterface(Type interfaceType, PluginBase p)
        {
            try
            {
                // A missing type throws here and is reported by the catch.
                var type = Type.GetType(p.AssemblyQualifiedName, true); // throwOnError = True
                if (ReflectionHelper.typeImplementsInterface(interfaceType, type) == false)
                {
                    return new Tuple<bool, string, FSharpOption<PluginBase>>(false, String.Format("{0} does not implement {1} interface", type.FullName, interfaceType.FullName), FSharpOption<PluginBase>.Some(p));
                }
                return new Tuple<bool, string, FSharpOption<PluginBase>>(true, "", FSharpOption<PluginBase>.Some(p));
            }
            catch (Exception ex)
            {
                // Every outcome returns the plugin, so callers can tell which one failed. The
                // message carries the full exception text.
                return new Tuple<bool, string, FSharpOption<PluginBase>>(false, String.Format("Unable to load {0}. {1}", p.AssemblyQualifiedName, ex.ToString()), FSharpOption<PluginBase>.Some(p));
            }
        }
    }
}
