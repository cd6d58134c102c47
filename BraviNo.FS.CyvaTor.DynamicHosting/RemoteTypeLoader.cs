/*
 * Loads assemblies from a folder and reports the services and plugins found in them; as a
 * MarshalByRefObject it can be created in another AppDomain and called through a proxy.
 * LoadAssemblies fills _types, the state that LoadedTypes and GetWcfServices read, so it must run
 * before GetWcfServices returns anything. GetServiceInterfaces prefers service classes that are
 * named in config files and recorded in the current-services table, and otherwise hands the path
 * to ServiceDiscovery.LoadRemoteAssemblies. The plugin methods parse a manifest once through
 * doPluginCheck, then run the returned check on each plugin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using System.IO;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Bootstrap;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Config;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
    /// <summary>
    /// This class is loaded onto disposable AppDomains to load in services non-destructively, then disposed of when unloaded services
    /// </summary>
    [Serializable]
    public class RemoteTypeLoader : MarshalByRefObject
    {
        /// <summary>
        /// Holds the types from the last LoadAssemblies call. The constructor stores the list it
        /// receives, not a copy, so the caller's list and this field change together.
        /// </summary>
        internal List<Type> _types;

        /// <summary>
        /// Holds bare file names such as "Foo.dll", compared exactly with the file-name part of
        /// each assembly path.
        /// </summary>
        internal string[] ignoredDlls;

        public RemoteTypeLoader(List<Type> _types) {
            this._types = _types;
            // dll-ignore.txt must exist beside the executable, or ReadAllLines throws and the
            // loader is not created; surrounding spaces on each line are trimmed.
            this.ignoredDlls = (from i in File.ReadAllLines(Path.Combine(Utils.exePath, @"dll-ignore.txt")) select i.Trim()).ToArray();
        }

        public RemoteTypeLoader()
            : this(new List<Type>()) { }

        /// <summary>
        /// Gets the loaded types
        /// </summary>
        public IEnumerable<Type> LoadedTypes {
            get {
                // The list itself is returned under an IEnumerable view, so later changes to
                // _types show through to anyone still enumerating it.
                return _types.AsEnumerable();
            }
        }

        /// <summary>
        /// This method is used to load an assembly on a separate AppDomain so the DLLs can be unloaded
        /// </summary>
        /// <param name="asmQualifiedName"></param>
        public void LoadType(string asmQualifiedName)
        {
            // throwOnError is true, so a name that cannot be resolved throws instead of returning
            // null; the Type is discarded and the call only loads it into this AppDomain.
            Type.GetType(asmQualifiedName, true);
        }

        /// <summary>
        /// Loads a single assembly catching any possible errors
        /// </summary>
        /// <param name="assemblyFile"></param>
        /// <returns></returns>
        public Type[] LoadAssembly(string assemblyFile, FSharpFunc<Type, bool> filter)
        {
            string name = Path.GetFileName(assemblyFile);
            // Only the file name is checked, so "C:\bin\Foo.dll" and "D:\x\Foo.dll" are both
            // skipped if "Foo.dll" is listed.
            if (ignoredDlls.Contains(name)) {
                Logger.logDebug("ignoring (not loading) " + name);
                return new Type[] { };
            }
            Logger.logInfo("Loading " + Path.GetFileName(assemblyFile) + ", AppDomain:" + AppDomain.CurrentDomain.FriendlyName);
            // A null option means the load failed, and the file contributes no types instead of
            // throwing.
            var asmLoaded = ServiceDiscovery.TryLoadAssembly(assemblyFile, null);
            if (asmLoaded != null) {
                var asm = asmLoaded.Value;
                // Duplicate Type entries are removed before the filter runs, so each type appears
                // once in the result.
                return Microsoft.FSharp.Collections.SeqModule.ToArray(Microsoft.FSharp.Collections.SeqModule.Filter(filter, asm.GetTypes().Distinct()));
            }
            else {
                return new Type[] { };
            }
        }

        /// <summary>
        /// Loads every dll and exe in the folder and returns their types
        /// </summary>
        /// <param name="path"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public Type[] LoadAssembliesAndReturn(string path, FSharpFunc<Type, bool> filter)
        {
            string[] searchPatterns = new [] { "*.dll", "*.exe" };

            // Each pattern becomes a list of files in the path, and the files are joined into one
            // array; each file is then turned into types with this loader and the filter, and the
            // results are joined in the same order.
            return ArrayModule.Collect<string, Type>(
                new ServiceDiscovery.AssemblyLoader(this, filter),
                ArrayModule.Collect<string, string>(new ServiceDiscovery.FileFinder(path), searchPatterns));
        }

        /// <summary>
        /// Loads assemblies non-destructively
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public Tuple<string,string,string>[] LoadAssemblies(string path, FSharpFunc<Type, bool> filter)
        {
            // Loads every type unfiltered so that _types holds them all; the caller's filter only
            // decides which identities come back.
            var loaded = LoadAssembliesAndReturn(path, new ServiceDiscovery.AlwaysTrueTypeFilter());
            var identities = ArrayModule.Filter(filter, loaded).Select(type => ServiceDiscovery.GetTypeIdentity(type)).ToArray();
            // Clearing before AddRange replaces the results of any earlier load instead of adding
            // to them.
            _types.Clear();
            _types.AddRange(loaded);
            // Identities that share the selector's key collapse to the first one met, so two types
            // from one assembly can yield one tuple.
            return SeqModule.ToArray(SeqModule.DistinctBy<Tuple<string, string, string>, string>(new ServiceDiscovery.AssemblyQualifiedNameSelector(), identities));
        }

        public Tuple<string,string,string>[] LoadAllAssemblies(string path)
        {
            return this.LoadAssemblies(path, new ServiceDiscovery.AllTypesFilter());
        }

        public Tuple<bool, string, Microsoft.FSharp.Core.FSharpOption<Config.Plugins>>[] LoadUIPlugin(string pluginElemStr, string svcFullName)
        {
            var pluginCheckT = doPluginCheck<NodeUIPlugin>(typeof(NodeUIPlugin), pluginElemStr);
            // A failed parse yields one false entry whose message is "Invalid manifest." followed
            // by the text of the parse exception.
            if (pluginCheckT.Item1 == null) {
                return new[] { new Tuple<bool, string, Microsoft.FSharp.Core.FSharpOption<Config.Plugins>>(false, "Invalid manifest." + pluginCheckT.Item2.Value, null) };
            }
            var plugins = pluginCheckT.Item1.Value;
            // The check runs lazily inside the sequence for each NodeUIPlugins entry; ToArray
            // forces every check to run.
            var pluginCheck = pluginCheckT.Item3;
            return SeqModule.ToArray<Tuple<bool, string, FSharpOption<Config.Plugins>>>(
                new ServiceDiscovery.PluginCheckSequence(pluginCheck, plugins.NodeUIPlugins));
        }

        public Tuple<bool, string, Microsoft.FSharp.Core.FSharpOption<Config.Plugins>>[] LoadServiceHostPlugins(string pluginElemStr, string svcAssemblyQualifiedName)
        {
            // The check is built with the IServiceHostPlugin interface, while the plugin type
            // parameter is PluginBase.
            var pluginCheckT = doPluginCheck<PluginBase>(typeof(global::BraviNo.FS.CyvaTor.Plugins.IServiceHostPlugin), pluginElemStr);
            if (pluginCheckT.Item1 == null) {
                return new Tuple<bool, string, Microsoft.FSharp.Core.FSharpOption<Config.Plugins>>[] { new Tuple<bool, string, Microsoft.FSharp.Core.FSharpOption<Config.Plugins>>(false, "Invalid manifest." + pluginCheckT.Item2.Value, null) };
            }
            var plugins = pluginCheckT.Item1.Value;
            var pluginCheck = pluginCheckT.Item3;

            return SeqModule.ToArray<Tuple<bool, string, FSharpOption<Config.Plugins>>>(
                new ServiceDiscovery.ServiceHostPluginCheckSequence(plugins, pluginCheck));
        }

        public Tuple<string, string, string>[] GetServiceInterfaces(string dbProvider, string tsqlConString, string path, string[] svcCfgFiles)
        {
            // Files that fail to load as XML are dropped, so one bad config file does not stop the
            // rest.
            var loadedSvcCfgFiles =
                ArrayModule.Choose<string, XmlDocument>(new ServiceDiscovery.XmlDocumentLoader(), svcCfgFiles);

            // Service nodes from all documents are flattened into one array, and only nodes for
            // which NodeInnerTextOption yields text are kept, as class names.
            var infoEntries =
                ArrayModule.Choose<XmlNode, string>(new ServiceDiscovery.NodeInnerTextOption(),
                    ArrayModule.Collect<XmlNode[], XmlNode>(new ServiceDiscovery.IdentityNodeArray(),
                        loadedSvcCfgFiles.Select(xml => ServiceDiscovery.SelectServiceNodes(xml)).ToArray()));

            foreach (var elm in infoEntries) {
                Logger.logDebug("Found service class in config: " + elm);
            }
            if (infoEntries.Length > 0) {
                Logger.logInfo("Loading assemblies via config. AppDomain:" + AppDomain.CurrentDomain.FriendlyName);
                // This branch runs only when some config named a service class, and only then is
                // the current-services table opened.
                var currentServiceTable = DataAccess.CurrentServicesTable.CurrentServiceTableOps.getInstance.Invoke(new Tuple<string, string>(dbProvider, tsqlConString));
                // Read bottom-up: distinct hosts from the table are matched against path, then
                // kept if their class name is in infoEntries, then resolved to type arrays through
                // this loader, then flattened.
                var allImpTypes =
                    ArrayModule.Collect<Type[], Type>(new ServiceDiscovery.IdentityTypeArray(),
                        ListModule.ToArray(
                            ListModule.Choose<Tuple<string, string>, Type[]>(new ServiceDiscovery.AssemblyServiceTypes(this),
                                ListModule.Filter<Tuple<string, string>>(new ServiceDiscovery.ClassNameMatcher(infoEntries),
                                    ListModule.Choose<CurrentServiceDTO, Tuple<string, string>>(new ServiceDiscovery.CurrentServiceMatcher(path), currentServiceTable.GetDistinctHosts())))));

                if (allImpTypes.Length > 0) {
                    Logger.logInfo("Found " + allImpTypes.Length.ToString() + " services via config. AppDomain:" + AppDomain.CurrentDomain.FriendlyName);
                    return allImpTypes.Select(tp => ServiceDiscovery.GetTypeVersionIdentity(tp)).ToArray();
                }
                // If no type was found this way, the result is the same as when no config names a
                // service.
                return ServiceDiscovery.LoadRemoteAssemblies(this, path, null);
            }
            return ServiceDiscovery.LoadRemoteAssemblies(this, path, null);
        }

        public Tuple<string, string , string, string, string, bool, string>[] GetWcfServices(string[] contracts)
        {
            // Returns an empty array while _types is empty, for example before LoadAssemblies has
            // run.
            if (_types.Count == 0) {
                return new Tuple<string, string, string, string, string, bool, string>[0];
            }
            string configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            // With no configuration file, a null option is given to ServiceDocumentFilter.
            FSharpOption<XmlDocument> webAppConfig = string.IsNullOrEmpty(configFile)
                ? null
                : BraviNo.FS.CyvaTor.Common.Utils.tryGetXml(new FileInfo(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile));
            // Interfaces among the loaded types are kept when ContractTypeMatcher matches them
            // against contracts.
            var hostTypes = SeqModule.Choose<Type, Type>(new ServiceDiscovery.ContractTypeMatcher(contracts),
                SeqModule.Filter<Type>(new ServiceDiscovery.InterfaceTypeFilter(), LoadedTypes));
            // Only classes that also pass ConcreteServiceClassFilter are offered as
            // implementations.
            var serviceClasses = ListModule.Filter<Type>(new ServiceDiscovery.ConcreteServiceClassFilter(),
                ListModule.Filter<Type>(new ServiceDiscovery.ClassTypeFilter(), SeqModule.ToList(LoadedTypes)));

            // Each contract interface is paired with a service class when one is found, the pairs
            // are filtered against the config document, and each pair becomes a seven-field info
            // tuple.
            return SeqModule.Map<Tuple<Type, Type>, Tuple<string, string, string, string, string, bool, string>>(new ServiceDiscovery.ServiceTypeInfoMapper(),
                SeqModule.Filter<Tuple<Type, Type>>(new ServiceDiscovery.ServiceDocumentFilter(webAppConfig),
                    SeqModule.Choose<Type, Tuple<Type, Type>>(new ServiceDiscovery.ContractClassPairFinder(serviceClasses), hostTypes))).ToArray();
        }

        /// <summary>
        /// Parses the plugin manifest and returns the plugins, any parse error and the check run for each plugin
        /// </summary>
        internal Tuple<Microsoft.FSharp.Core.FSharpOption<Config.Plugins>, Microsoft.FSharp.Core.FSharpOption<Exception>, Microsoft.FSharp.Core.FSharpFunc<TPlugin, Tuple<bool, string, Microsoft.FSharp.Core.FSharpOption<Config.PluginBase>>>> doPluginCheck<TPlugin>(Type interfaceType, string pluginElemStr) where TPlugin : Config.PluginBase
        {
            // A manifest string that does not parse as XML gives an error, as a failed
            // deserialization does, so the caller returns an invalid-manifest entry.
            FSharpOption<XmlDocument> pluginDoc = BraviNo.FS.CyvaTor.Common.Utils.tryParseXml(pluginElemStr);
            var parsed = pluginDoc == null
                ? new Tuple<FSharpOption<Config.Plugins>, FSharpOption<Exception>>(null, FSharpOption<Exception>.Some(new XmlException("The manifest is not well-formed XML.")))
                : ServiceDiscovery.TryDeserializePlugins(pluginDoc.Value.DocumentElement);
            // The check function is built even when parsing failed; callers detect the failure
            // from the empty first item.
            return new Tuple<FSharpOption<Config.Plugins>, FSharpOption<Exception>, Microsoft.FSharp.Core.FSharpFunc<TPlugin, Tuple<bool, string, FSharpOption<Config.PluginBase>>>>(parsed.Item1, parsed.Item2, new ServiceDiscovery.PluginInterfaceCheck<TPlugin>(interfaceType));
        }
    }
}
