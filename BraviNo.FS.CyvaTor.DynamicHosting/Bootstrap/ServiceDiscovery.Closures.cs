/*
 * Supplies each step of discovering services in a domain as a serializable F# function object:
 * finding files, loading assemblies and their types, reading config XML, picking contracts and the
 * classes that implement them, and describing each pair for hosting. Each class keeps its inputs
 * in fields set by its constructor and does its work in Invoke, so F# code can call it like any
 * closure, and [Serializable] lets an instance be marshaled by value into another app domain. A
 * null FSharpOption is None, so a step that returns null drops that item wherever a choose step
 * runs it. AssemblyServiceTypes is the one step with a side effect: it grows loader._types. The
 * two plugin sequences run a check on each plugin only when they are enumerated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Config;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.DynamicHosting;

namespace Bootstrap
{
    /// <summary>The function values RemoteTypeLoader composes to discover services in a domain.</summary>
    internal static partial class ServiceDiscovery
    {
        /// <summary>
        /// Passes every file to loader.LoadAssembly with the filter fixed at construction, so one
        /// loader and filter pair serves every file the pipeline maps over.
        /// </summary>
        [Serializable]
        internal class AssemblyLoader : FSharpFunc<string, Type[]>
        {
            internal RemoteTypeLoader loader;
            internal FSharpFunc<Type, bool> filter;
            internal AssemblyLoader(RemoteTypeLoader loader, FSharpFunc<Type, bool> filter) { this.loader = loader; this.filter = filter; }
            public override Type[] Invoke(string file) { return loader.LoadAssembly(file, filter); }
        }

        /// <summary>
        /// Lists the files in the one directory given at construction that match a pattern such as
        /// "*.dll". This overload of Directory.GetFiles does not search subdirectories, and it
        /// throws if the directory is missing.
        /// </summary>
        [Serializable]
        internal class FileFinder : FSharpFunc<string, string[]>
        {
            internal string path;
            internal FileFinder(string path) { this.path = path; }
            public override string[] Invoke(string pattern) { return Directory.GetFiles(path, pattern); }
        }

        /// <summary>
        /// Accepts every type, so AssemblyServiceTypes gets the whole assembly before it picks out
        /// contracts.
        /// </summary>
        [Serializable]
        internal class AlwaysTrueTypeFilter : FSharpFunc<Type, bool>
        {
            public override bool Invoke(Type t) { return true; }
        }

        /// <summary>
        /// Accepts every type.
        /// </summary>
        [Serializable]
        internal class AllTypesFilter : FSharpFunc<Type, bool>
        {
            public override bool Invoke(Type t) { return true; }
        }

        /// <summary>
        /// Returns Item2 of the triple; this class knows only the position, not what was stored
        /// there.
        /// </summary>
        [Serializable]
        internal class AssemblyQualifiedNameSelector : FSharpFunc<Tuple<string, string, string>, string>
        {
            public override string Invoke(Tuple<string, string, string> t) { return t.Item2; }
        }

        /// <summary>
        /// Wraps the path in a FileInfo and returns Utils.tryGetXml's option unchanged, so callers
        /// must handle a None result.
        /// </summary>
        [Serializable]
        internal class XmlDocumentLoader : FSharpFunc<string, FSharpOption<XmlDocument>>
        {
            public override FSharpOption<XmlDocument> Invoke(string file) { return Utils.tryGetXml(new FileInfo(file)); }
        }

        /// <summary>
        /// Always answers Some, even for empty inner text, so as a chooser it never drops a node; a
        /// null node throws.
        /// </summary>
        [Serializable]
        internal class NodeInnerTextOption : FSharpFunc<XmlNode, FSharpOption<string>>
        {
            public override FSharpOption<string> Invoke(XmlNode node) { return FSharpOption<string>.Some(node.InnerText); }
        }

        /// <summary>
        /// Hands back the same array instance, for a slot in the pipeline that expects a mapping
        /// function.
        /// </summary>
        [Serializable]
        internal class IdentityNodeArray : FSharpFunc<XmlNode[], XmlNode[]>
        {
            public override XmlNode[] Invoke(XmlNode[] nodes) { return nodes; }
        }

        /// <summary>
        /// Hands back the same array instance unchanged.
        /// </summary>
        [Serializable]
        internal class IdentityTypeArray : FSharpFunc<Type[], Type[]>
        {
            public override Type[] Invoke(Type[] types) { return types; }
        }

        /// <summary>Keeps the (service type, assembly file) pairs whose type the config names.</summary>
        [Serializable]
        internal class ClassNameMatcher : FSharpFunc<Tuple<string, string>, bool>
        {
            internal string[] classNames;
            internal ClassNameMatcher(string[] classNames) { this.classNames = classNames; }
            /// <summary>
            /// Contains with the default comparer is an exact, case-sensitive match on the service
            /// type name; an empty list keeps no pair.
            /// </summary>
            public override bool Invoke(Tuple<string, string> t) { return classNames.Contains(t.Item1); }
        }

        /// <summary>
        /// Loads a recorded service's assembly and answers its service contracts; every type it
        /// holds joins the loader's types, which GetWcfServices pairs the contracts with.
        /// </summary>
        [Serializable]
        internal class AssemblyServiceTypes : FSharpFunc<Tuple<string, string>, FSharpOption<Type[]>>
        {
            internal RemoteTypeLoader loader;
            internal AssemblyServiceTypes(RemoteTypeLoader loader) { this.loader = loader; }
            public override FSharpOption<Type[]> Invoke(Tuple<string, string> t)
            {
                // A blank path or a file that no longer exists gives None before any load, so that
                // record is skipped instead of throwing.
                if (string.IsNullOrEmpty(t.Item2) || !File.Exists(t.Item2)) return null;
                var types = loader.LoadAssembly(t.Item2, new AlwaysTrueTypeFilter());
                // Appends only the types the list does not already hold, so loading one assembly
                // for two recorded services adds its types once.
                loader._types.AddRange(types.Where(ty => !loader._types.Contains(ty)));
                // An assembly with no type that passes wcfServiceFilter still gives Some of an
                // empty array, not None.
                return FSharpOption<Type[]>.Some(types.Where(ty => WCFUtils.wcfServiceFilter(ty)).ToArray());
            }
        }

        [Serializable]
        internal class InterfaceTypeFilter : FSharpFunc<Type, bool>
        {
            /// <summary>
            /// Keeps interfaces, the candidates for contracts.
            /// </summary>
            public override bool Invoke(Type t) { return t.IsInterface; }
        }

        [Serializable]
        internal class ClassTypeFilter : FSharpFunc<Type, bool>
        {
            /// <summary>
            /// Keeps every class, including abstract and open generic ones;
            /// ConcreteServiceClassFilter narrows further.
            /// </summary>
            public override bool Invoke(Type t) { return t.IsClass; }
        }

        [Serializable]
        internal class ConcreteServiceClassFilter : FSharpFunc<Type, bool>
        {
            /// <summary>
            /// A type passes only if it can be created directly. It must not be abstract
            /// (interfaces count as abstract), must have no open generic parameters, and must have
            /// a parameterless constructor that GetConstructor finds, and this overload finds only
            /// public ones.
            /// </summary>
            public override bool Invoke(Type t) { return !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null; }
        }

        [Serializable]
        internal class ContractTypeMatcher : FSharpFunc<Type, FSharpOption<Type>>
        {
            internal string[] contracts;
            internal ContractTypeMatcher(string[] contracts) { this.contracts = contracts; }
            /// <summary>
            /// Gives Some t when t's full name is listed, else None; the match is exact, so a list
            /// holding "A.IOrders" keeps A.IOrders but not A.IOrdersV2.
            /// </summary>
            public override FSharpOption<Type> Invoke(Type t) { return contracts.Contains(t.FullName) ? FSharpOption<Type>.Some(t) : null; }
        }

        /// <summary>Pairs a contract with the first class that implements it.</summary>
        [Serializable]
        internal class ContractClassPairFinder : FSharpFunc<Type, FSharpOption<Tuple<Type, Type>>>
        {
            internal FSharpList<Type> classes;
            internal ContractClassPairFinder(FSharpList<Type> classes) { this.classes = classes; }
            public override FSharpOption<Tuple<Type, Type>> Invoke(Type contract)
            {
                // When several classes implement the contract, the first in list order wins.
                // IsAssignableFrom also accepts a class that gets the interface through a base
                // class.
                var cls = classes.FirstOrDefault(c => contract.IsAssignableFrom(c));
                return cls == null ? null : FSharpOption<Tuple<Type, Type>>.Some(Tuple.Create(contract, cls));
            }
        }

        /// <summary>Keeps the pairs whose class the domain's config declares, when it declares any.</summary>
        [Serializable]
        internal class ServiceDocumentFilter : FSharpFunc<Tuple<Type, Type>, bool>
        {
            internal FSharpOption<XmlDocument> cfg;
            internal ServiceDocumentFilter(FSharpOption<XmlDocument> cfg) { this.cfg = cfg; }
            public override bool Invoke(Tuple<Type, Type> pair)
            {
                // With no config document (None is null), every pair passes.
                if (cfg == null) return true;
                // The service names are read from the document each time a pair is checked.
                var names = SelectServiceNodes(cfg.Value).Select(n => n.InnerText).ToArray();
                // An empty name list also lets every pair through. Otherwise, for example, names
                // ["Shop.OrderService"] keep (IOrders, Shop.OrderService) and drop (IOrders,
                // Shop.LegacyOrders).
                return names.Length == 0 || names.Contains(pair.Item2.FullName);
            }
        }

        /// <summary>(contract, class) to (name, assembly-qualified name, version, contract, config file, REST, runtime).</summary>
        [Serializable]
        internal class ServiceTypeInfoMapper : FSharpFunc<Tuple<Type, Type>, Tuple<string, string, string, string, string, bool, string>>
        {
            public override Tuple<string, string, string, string, string, bool, string> Invoke(Tuple<Type, Type> pair)
            {
                // GetTypeIdentity's triple fills the first three fields of the result, in order.
                var id = GetTypeIdentity(pair.Item2);
                // The domain's config is the service's when discovery was given one (Mono names the folder otherwise);
                // without one, the config the service's assembly would have beside it, in the service's folder.
                var cfg = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                return Tuple.Create(id.Item1, id.Item2, id.Item3, pair.Item1.FullName,
                    File.Exists(cfg) ? cfg : new Uri(pair.Item2.Assembly.CodeBase).LocalPath + ".config", WCFUtils.isRESTService(pair.Item2),
                    pair.Item2.Assembly.ImageRuntimeVersion);
            }
        }

        /// <summary>
        /// Passes the plugin to CheckPluginInterface with the interface fixed at construction.
        /// Being generic in T lets the same check fit functions typed on a PluginBase subclass.
        /// </summary>
        [Serializable]
        internal class PluginInterfaceCheck<T> : FSharpFunc<T, Tuple<bool, string, FSharpOption<PluginBase>>> where T : PluginBase
        {
            internal Type iface;
            internal PluginInterfaceCheck(Type iface) { this.iface = iface; }
            public override Tuple<bool, string, FSharpOption<PluginBase>> Invoke(T p) { return CheckPluginInterface(iface, p); }
        }
            /// <summary>Recorded services at path: (service type, assembly file).</summary>
        [Serializable]
        internal class CurrentServiceMatcher : FSharpFunc<CurrentServiceDTO, FSharpOption<Tuple<string, string>>>
        {
            internal string path;
            internal CurrentServiceMatcher(string path) { this.path = path; }
            public override FSharpOption<Tuple<string, string>> Invoke(CurrentServiceDTO dto)
            {
                // Paths compare ordinally and ignore case, so C:\Svc matches c:\svc; a trailing
                // separator or a relative form does not match.
                return string.Equals(dto.Path, path, StringComparison.OrdinalIgnoreCase)
                    ? FSharpOption<Tuple<string, string>>.Some(Tuple.Create(dto.ServiceName, dto.ServiceAssemblyFile)) : null;
            }
        }

        /// <summary>Each UI plugin checked, with a manifest holding that plugin alone.</summary>
        internal sealed class PluginCheckSequence : IEnumerable<Tuple<bool, string, FSharpOption<Plugins>>>
        {
            internal FSharpFunc<NodeUIPlugin, Tuple<bool, string, FSharpOption<PluginBase>>> check;
            internal List<NodeUIPlugin> plugins;
            internal PluginCheckSequence(FSharpFunc<NodeUIPlugin, Tuple<bool, string, FSharpOption<PluginBase>>> check, List<NodeUIPlugin> plugins) { this.check = check; this.plugins = plugins; }
            /// <summary>
            /// Being an iterator, it runs no check until enumerated and runs every check again on
            /// each enumeration. A failed check still yields its item, with the outcome in Item1
            /// and Item2.
            /// </summary>
            public IEnumerator<Tuple<bool, string, FSharpOption<Plugins>>> GetEnumerator()
            {
                foreach (var p in plugins)
                {
                    var r = check.Invoke(p);
                    // The check's own option result is dropped; the third item is always Some of a
                    // new manifest holding only p.
                    yield return Tuple.Create(r.Item1, r.Item2, FSharpOption<Plugins>.Some(new Plugins { NodeUIPlugins = new List<NodeUIPlugin> { p } }));
                }
            }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }

        /// <summary>Each service-host plugin checked, with a manifest holding that plugin alone.</summary>
        internal sealed class ServiceHostPluginCheckSequence : IEnumerable<Tuple<bool, string, FSharpOption<Plugins>>>
        {
            internal Plugins plugins;
            internal FSharpFunc<PluginBase, Tuple<bool, string, FSharpOption<PluginBase>>> check;
            internal ServiceHostPluginCheckSequence(Plugins plugins, FSharpFunc<PluginBase, Tuple<bool, string, FSharpOption<PluginBase>>> check) { this.plugins = plugins; this.check = check; }
            /// <summary>
            /// Lazy and per plugin like PluginCheckSequence, but over ServiceHostPlugins; a null
            /// list throws when enumeration starts, not at construction.
            /// </summary>
            public IEnumerator<Tuple<bool, string, FSharpOption<Plugins>>> GetEnumerator()
            {
                foreach (var p in plugins.ServiceHostPlugins)
                {
                    var r = check.Invoke(p);
                    yield return Tuple.Create(r.Item1, r.Item2, FSharpOption<Plugins>.Some(new Plugins { ServiceHostPlugins = new List<ServiceHostPlugin> { p } }));
                }
            }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }
    }
}
