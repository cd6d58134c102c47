/*
 * Defines the serializable model of a plugin manifest and the operations that find, load and query
 * manifests on disk. getAllPlugins searches every Plugins.xml under the plugins folder beside the
 * executable and parses each one into a Plugins tree through parseManifest. It splits the results
 * into valid and invalid by their success flag, and passes each regex matching rule in the valid
 * ones through RegexCache.getRegex ahead of matching. getValidPlugins and getValidUIPlugins build
 * on that scan, keyed by manifest path, while serviceMatchedFilter tests a parsed manifest's host
 * plugins against a service type through MatchingRule.DoMatch. The small FSharpFunc subclasses at
 * the end are the callbacks handed to the F# Seq and Array functions.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.DataAccess;

namespace BraviNo.FS.CyvaTor.Config
{
    /// <summary>
    /// Logging settings whose constructor sets logging enabled, a minimum level of Error and a
    /// maximum size of 512000.
    /// </summary>
    [Serializable]
    public class Logging
    {
        internal bool _enable;
        internal LogLevel _minLevel;
        internal int _maxSize;
        public Logging()
        {
            this._enable = true;
            this._minLevel = LogLevel.Error;
            this._maxSize = 512000;
        }
    }

    /// <summary>
    /// Holds one Logging block, created with its defaults so it is not null after construction.
    /// </summary>
    [Serializable]
    public class HostManagement
    {
        internal Logging _logging;
        public HostManagement()
        {
            this._logging = new Logging();
        }
    }

    [Serializable]
    public class Except
    {
        internal string _svc;
        public Except()
        {
            this._svc = "";
        }
    }

    /// <summary>
    /// Decides whether a service type name is accepted, either by exact text or by regular
    /// expression, as chosen by MatchType.
    /// </summary>
    [Serializable]
    public class MatchingRule
    {
        internal MatchType _matchType;
        internal string _valueToMatch;
        internal List<Except> _exemptionList;

        public MatchingRule()
        {
            this._matchType = MatchType.ExactMatch; //matchType: exactMatch, pattern
            this._valueToMatch = "";
            this._exemptionList = new List<Except>();
        }

        public MatchType MatchType
        {
            get { return this._matchType; }
            set { this._matchType = value; }
        }

        /// <summary>
        /// The service type name, or the pattern, that the rule matches.
        /// </summary>
        public string Value
        {
            get { return this._valueToMatch; }
            set { this._valueToMatch = value; }
        }

        /// <summary>
        /// With ExactMatch both strings are trimmed and compared with string.Equals, which is
        /// ordinal and case-sensitive, so " Foo.Svc " matches "Foo.Svc" but "foo.svc" does not. Any
        /// other MatchType treats pattern as a regular expression obtained from RegexCache and
        /// tests valueToMatch untrimmed; IsMatch succeeds on a match anywhere in the string unless
        /// the pattern is anchored. Callers pass the rule's own Value as pattern.
        /// </summary>
        internal bool DoMatch(string valueToMatch, string pattern)
        {
            if(this._matchType == MatchType.ExactMatch){
                // Trim is called on both arguments, so neither may be null on this path.
                return string.Equals(pattern.Trim(), valueToMatch.Trim());
            }
            else{
                // This is the same getRegex call that precompileRegexes makes for every Regex rule
                // in valid manifests.
                return RegexCache.getRegex.Invoke(pattern).IsMatch(valueToMatch);
            }
        }
    }

    /// <summary>
    /// Display data for a plugin, read from the Info element; the strings default to empty and
    /// Priority to zero.
    /// </summary>
    [Serializable]
    public class PluginInfo
    {
        internal int _priority;
        internal string _name;
        internal string _desc;
        internal string _icon;

        public PluginInfo()
        {
            this._priority = 0;
            this._name = "";
            this._desc = "";
            this._icon = "";
        }

        public int Priority
        {
            get { return this._priority; }
            set { this._priority = value; }
        }

        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        public string Description
        {
            get { return this._desc; }
            set { this._desc = value; }
        }

        public string Icon
        {
            get { return this._icon; }
            set { this._icon = value; }
        }
    }

    /// <summary>
    /// One key and value pair from a plugin's Configuration element, both empty by default.
    /// </summary>
    [Serializable]
    public class ConfigSetting
    {
        internal string _key;
        internal string _value;

        public ConfigSetting()
        {
            this._key = "";
            this._value="";
        }

        public string Key
        {
            get { return this._key; }
            set { this._key = value; }
        }

        public string Value
        {
            get { return this._value; }
            set { this._value = value; }
        }
    }

    [Serializable]
    public class ConfigurationSettings
    {
        internal List<ConfigSetting> _settings;

        public ConfigurationSettings()
        {
            this._settings = new List<ConfigSetting>();
        }

        public List<ConfigSetting> Settings
        {
            get { return this._settings; }
            set { this._settings = value; }
        }

        public NameValueCollection ToNameValueCollection()
        {
            var nv = new NameValueCollection();
            foreach (var item in this._settings)
            {
                // NameValueCollection.Add appends instead of replacing, so two settings with key a
                // and values 1 and 2 give nv["a"] equal to "1,2".
                nv.Add(item._key, item._value);
            }
            return nv;
        }
    }

    /// <summary>
    /// Common manifest entry for both plugin kinds: type and enabled are XML attributes, while
    /// Info, MatchingRule and Configuration are child elements. MatchingRule and PluginInfo start
    /// null and stay null when their element is absent, whereas Configuration starts as an empty
    /// settings list.
    /// </summary>
    [Serializable]
    public class PluginBase
    {
        internal bool _isEnabled;
        internal string _assemblyQualifiedName;
        internal MatchingRule _matchingRule;
        internal ConfigurationSettings _settings;
        internal PluginInfo _pluginInfo;

        public PluginBase()
        {
            this._isEnabled = false;
            this._assemblyQualifiedName = "";
            this._matchingRule = null;
            this._settings = new ConfigurationSettings();
            this._pluginInfo = null;
        }

        [XmlAttribute("type")]
        public string AssemblyQualifiedName
        {
            get { return this._assemblyQualifiedName; }
            set { this._assemblyQualifiedName = value; }
        }

        [XmlElement("Info")]
        public PluginInfo PluginInfo
        {
            get { return this._pluginInfo; }
            set { this._pluginInfo = value; }
        }

        [XmlElement("MatchingRule")]
        public MatchingRule MatchingRule
        {
            get { return this._matchingRule; }
            set { this._matchingRule = value; }
        }

        [XmlAttribute("enabled")]
        public bool IsEnabled
        {
            get { return this._isEnabled; }
            set { this._isEnabled = value; }
        }

        [XmlElement("Configuration")]
        public ConfigurationSettings ConfigurationSettings
        {
            get { return this._settings; }
            set { this._settings = value; }
        }

        /// <summary>
        /// The base version reports failure with the message "not implemented"; ServiceHostPlugin
        /// and NodeUIPlugin add no members, so both return that result.
        /// </summary>
        public virtual Tuple<bool,string> LoadAndValidate()
        {
            return new Tuple<bool, string>(false, "not implemented");
        }
    }

    [Serializable]
    public class ServiceHostPlugin : PluginBase
    {
    }

    [Serializable]
    public class NodeUIPlugin : PluginBase
    {
    }

    /// <summary>
    /// Root object of a Plugins.xml manifest, holding the host plugin and node UI plugin lists,
    /// both empty until filled.
    /// </summary>
    [Serializable]
    public class Plugins
    {
        internal List<ServiceHostPlugin> _hostPlugins;
        internal List<NodeUIPlugin> _nodeUIPlugins;

        public Plugins()
        {
            this._hostPlugins = new List<ServiceHostPlugin>();
            this._nodeUIPlugins = new List<NodeUIPlugin>();
        }

        public List<ServiceHostPlugin> ServiceHostPlugins
        {
            get { return this._hostPlugins; }
            set { this._hostPlugins = value; }
        }

        public List<NodeUIPlugin> NodeUIPlugins
        {
            get { return this._nodeUIPlugins; }
            set { this._nodeUIPlugins = value; }
        }
    }

    public static class PluginManifestOps
    {
        /// <summary>
        /// Creates the plugins folder beside the programs, which getAllPlugins searches.
        /// </summary>
        public static void checkPluginsBasePath()
        {
            Utils.createDir(Path.Combine(Utils.exePath, "plugins"));
        }

        /// <summary>
        /// Returns (ok, path, plugins, error) and does not let exceptions escape: a read or
        /// deserialize failure becomes ok false with None plugins and Some exception. On success ok
        /// is true only when the deserialized object is not null; a null result gives ok false with
        /// Some(null) as plugins and None as error, so Item3 alone does not tell validity.
        /// </summary>
        internal static Tuple<bool, string, FSharpOption<Plugins>, FSharpOption<Exception>> parseManifest(string file)
        {
            try
            {
                var xml = File.ReadAllText(file);
                var inst = Utils.deserialize<Plugins>(xml);

                return new Tuple<bool, string, FSharpOption<Plugins>, FSharpOption<Exception>>(inst != null, file, FSharpOption<Plugins>.Some(inst), null);
            }
            catch (Exception ex)
            {
                return new Tuple<bool, string, FSharpOption<Plugins>, FSharpOption<Exception>>(false, file, null, FSharpOption<Exception>.Some(ex));
            }
        }

        /// <summary>
        /// Collects, for each manifest that has a plugins value, the Value of every Regex rule
        /// across its node UI and host plugin lists and hands each to getRegex; ExactMatch rules
        /// are dropped by Choose. The Unit argument is not read. Every plugin reached here needs a
        /// MatchingRule element, because the pattern selectors read its fields directly.
        /// </summary>
        internal static void precompileRegexes(Tuple<bool, string, FSharpOption<Plugins>, FSharpOption<Exception>>[] validPlugins
                                , Unit unitVar0)
        {
            for (int index = 0; index < validPlugins.Length; index++)
            {
                var x = validPlugins[index];
                if (x.Item3 != null)
                {
                    Plugins value = x.Item3.Value;
                    var uiPatterns = SeqModule.Choose(new NodeUIRegexPattern(), value._nodeUIPlugins);
                    var hostPatterns = SeqModule.Choose(new HostRegexPattern(), value._hostPlugins);
                    // Choose and Append build lazy sequences; Iterate is what forces each getRegex
                    // call to happen.
                    SeqModule.Iterate(new PrecompileRegex(), SeqModule.Append(uiPatterns, hostPatterns));
                }
            }
        }

        /// <summary>
        /// Each call rescans the folder and parses every manifest again. The first array holds
        /// manifests whose ok flag is true and the second holds the rest, both in the order
        /// GetFiles returned their paths.
        /// </summary>
        public static Tuple<Tuple<bool, string, FSharpOption<Plugins>, FSharpOption<Exception>>[], Tuple<bool, string, FSharpOption<Plugins>, FSharpOption<Exception>>[]> getAllPlugins()
        {
            string path = System.IO.Path.Combine(Utils.exePath, "plugins");
            // Only files named Plugins.xml are found, at any depth below plugins;
            // Directory.GetFiles throws DirectoryNotFoundException when the folder is missing,
            // which is why checkPluginsBasePath exists.
            string[] files = Directory.GetFiles(path, "Plugins.xml", SearchOption.AllDirectories);

            // Every file is parsed before the split, and a failed parse lands in the invalid array
            // with its exception instead of stopping the scan.
            var validAndInvalid = ArrayModule.Partition(new IsValidManifest(), Array.ConvertAll(files, x => parseManifest(x)));

            precompileRegexes(validAndInvalid.Item1, null);

            return new Tuple<Tuple<bool, string, FSharpOption<Plugins>, FSharpOption<Exception>>[], Tuple<bool, string, FSharpOption<Plugins>, FSharpOption<Exception>>[]>(validAndInvalid.Item1, validAndInvalid.Item2);
        }

        /// <summary>
        /// Projects each valid manifest to a (path, Plugins) pair, keeping the first entry per
        /// path, and keeps the pairs for which fFilter returns true. Reading Item3.Value works
        /// because a true ok flag from parseManifest implies a non-null Plugins.
        /// </summary>
        public static Tuple<string, Plugins>[] getValidPlugins(FSharpFunc<Plugins, bool> fFilter)
        {
            var all = PluginManifestOps.getAllPlugins();
            var valid = all.Item1;
            var distinctValid = SeqModule.DistinctBy(new PathOfManifest(), valid);
            var mapped = SeqModule.Map(new ToPathAndPlugins(), distinctValid);
            // ToArray forces the lazy pipeline, so fFilter runs once per distinct manifest during
            // this call.
            return SeqModule.ToArray(SeqModule.Filter(new MatchesFilter(fFilter), mapped));
        }

        /// <summary>
        /// Maps each manifest path to that manifest's NodeUIPlugins list, including manifests whose
        /// list is empty. Distinct paths matter here because Dictionary.Add throws
        /// ArgumentException on a duplicate key.
        /// </summary>
        public static Dictionary<string, List<NodeUIPlugin>> getValidUIPlugins()
        {
            var all = getAllPlugins();
            var valid = all.Item1;

            var distinctValid = SeqModule.DistinctBy(new PathOfUIManifest(), valid);
            var pathsAndUIPlugins = SeqModule.ToArray(SeqModule.Map(new ToPathAndUIPlugins(), distinctValid));
            var uiPluginsByPath = new Dictionary<string, List<NodeUIPlugin>>();
            for (int index = 0; index < pathsAndUIPlugins.Length; index++)
            {
                var x = pathsAndUIPlugins[index];
                uiPluginsByPath.Add(x.Item1, x.Item2);
            }
            return uiPluginsByPath;
        }

        /// <summary>
        /// True when at least one host plugin's MatchingRule accepts svcType; TryFind stops at the
        /// first match and gives None, represented as null, when none does. Node UI plugins are not
        /// consulted, and the result is logged at debug level before it is returned.
        /// </summary>
        public static bool serviceMatchedFilter(string svcType, Plugins pl)
        {
            FSharpOption<ServiceHostPlugin> matchingPlugin = SeqModule.TryFind<ServiceHostPlugin>(new PluginManifestOps.MatchesService(svcType), pl._hostPlugins);
            bool matched = matchingPlugin != null;
            Logger.logDebug(string.Format("Plugin match? ServiceToMatch:{0}, Matched?:{1}", svcType, matched));
            return matched;
        }

        /// <summary>
        /// These FSharpFunc subclasses are the callbacks passed to ArrayModule and SeqModule; each
        /// overrides Invoke and holds at most one captured value. This one is the Partition test,
        /// returning the ok flag set by parseManifest.
        /// </summary>
        [Serializable]
        internal class IsValidManifest : FSharpFunc<Tuple<bool, string, FSharpOption<Plugins>, FSharpOption<Exception>>, bool>
        {
            internal IsValidManifest()
            {
            }

            public override bool Invoke(Tuple<bool, string, FSharpOption<Plugins>, FSharpOption<Exception>> tupledArg)
            {
                return tupledArg.Item1;
            }
        }

        [Serializable]
        internal class NodeUIRegexPattern : FSharpFunc<NodeUIPlugin, FSharpOption<string>>
        {
            internal NodeUIRegexPattern()
            {
            }

            /// <summary>
            /// Returns the rule's Value as Some for a Regex rule and None, represented as null,
            /// otherwise, so Choose keeps only regex patterns.
            /// </summary>
            public override FSharpOption<string> Invoke(NodeUIPlugin plugin)
            {
                if (plugin._matchingRule._matchType == MatchType.Regex)
                    return FSharpOption<string>.Some(plugin._matchingRule._valueToMatch);
                else
                    return null;
            }
        }

        [Serializable]
        internal class PrecompileRegex : FSharpFunc<string, Unit>
        {
            internal PrecompileRegex()
            {
            }

            /// <summary>
            /// The Regex returned is discarded, since the call is made for its effect on
            /// RegexCache; returning null is how the F# Unit value is represented.
            /// </summary>
            public override Unit Invoke(string pattern)
            {
                RegexCache.getRegex.Invoke(pattern);
                return null;
            }
        }

        [Serializable]
        internal class HostRegexPattern : FSharpFunc<ServiceHostPlugin, FSharpOption<string>>
        {
            internal HostRegexPattern()
            {
            }

            /// <summary>
            /// Same selection as NodeUIRegexPattern, applied to host plugins.
            /// </summary>
            public override FSharpOption<string> Invoke(ServiceHostPlugin plugin)
            {
                if (plugin._matchingRule._matchType == MatchType.Regex)
                    return FSharpOption<string>.Some(plugin._matchingRule._valueToMatch);
                else
                    return null;
            }
        }

        [Serializable]
        internal class MatchesFilter : FSharpFunc<Tuple<string, Plugins>, bool>
        {
            public FSharpFunc<Plugins, bool> fFilter;

            internal MatchesFilter(FSharpFunc<Plugins, bool> fFilter)
            {
                this.fFilter = fFilter;
            }

            /// <summary>
            /// Applies the captured filter to the Plugins half of the pair; the path plays no part
            /// in the decision.
            /// </summary>
            public override bool Invoke(Tuple<string, Plugins> tupledArg)
            {
                return fFilter.Invoke(tupledArg.Item2);
            }
        }

        [Serializable]
        internal class ToPathAndPlugins : FSharpFunc<Tuple<bool, string, FSharpOption<Plugins>, FSharpOption<Exception>>, Tuple<string, Plugins>>
        {
            internal ToPathAndPlugins()
            {
            }

            public override Tuple<string, Plugins> Invoke(Tuple<bool, string, FSharpOption<Plugins>, FSharpOption<Exception>> tupledArg)
            {
                // Drops the ok flag and error, which are true and None for every valid manifest.
                return new Tuple<string, Plugins>(tupledArg.Item2, tupledArg.Item3.Value);
            }
        }

        [Serializable]
        internal class PathOfManifest : FSharpFunc<Tuple<bool, string, FSharpOption<Plugins>, FSharpOption<Exception>>, string>
        {
            internal PathOfManifest()
            {
            }

            /// <summary>
            /// Key selector for DistinctBy in getValidPlugins, using the manifest path as the key.
            /// </summary>
            public override string Invoke(Tuple<bool, string, FSharpOption<Plugins>, FSharpOption<Exception>> tupledArg)
            {
                return tupledArg.Item2;
            }
        }

        [Serializable]
        internal class PathOfUIManifest : FSharpFunc<Tuple<bool, string, FSharpOption<Plugins>, FSharpOption<Exception>>, string>
        {
            internal PathOfUIManifest()
            {
            }

            public override string Invoke(Tuple<bool, string, FSharpOption<Plugins>, FSharpOption<Exception>> tupledArg)
            {
                // Same key as PathOfManifest, used by getValidUIPlugins so each path reaches
                // Dictionary.Add once.
                return tupledArg.Item2;
            }
        }

        [Serializable]
        internal class ToPathAndUIPlugins : FSharpFunc<Tuple<bool, string, FSharpOption<Plugins>, FSharpOption<Exception>>, Tuple<string, List<NodeUIPlugin>>>
        {
            internal ToPathAndUIPlugins()
            {
            }

            public override Tuple<string, List<NodeUIPlugin>> Invoke(Tuple<bool, string, FSharpOption<Plugins>, FSharpOption<Exception>> tupledArg)
            {
                // The tuple carries the manifest's own NodeUIPlugins list object, not a copy of
                // it.
                return new Tuple<string, List<NodeUIPlugin>>(tupledArg.Item2, tupledArg.Item3.Value._nodeUIPlugins);
            }
        }

        [Serializable]
        internal class MatchesService : FSharpFunc<ServiceHostPlugin, bool>
        {
            public string svcType;

            internal MatchesService(string svcType)
            {
                this.svcType = svcType;
            }

            /// <summary>
            /// Passes the plugin's own Value as the pattern, so for a Regex rule svcType is tested
            /// against that expression and for ExactMatch the two trimmed strings must be equal.
            /// Each host plugin searched needs a MatchingRule, as mRule is used directly.
            /// </summary>
            public override bool Invoke(ServiceHostPlugin plugin)
            {
                MatchingRule mRule = plugin._matchingRule;
                return mRule.DoMatch(this.svcType, mRule._valueToMatch);
            }
        }
    }
}
