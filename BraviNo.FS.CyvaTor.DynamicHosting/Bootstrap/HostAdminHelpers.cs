/*
 * Tracks hosted services as (admin URI, service type, path) tuples in
 * HostAdminSvcAll._hostedServices and reaches each host through an IHostAdmin client built from
 * the admin URI. Small FSharpFunc subclasses act as predicates, projections and choosers passed to
 * F# Array and Seq module functions. StopHostedService stops a host, kills its process if it is
 * still alive and drops its tuple. GetHostedServiceDetails queries every tracked host and records
 * the positions of unreachable entries in a list the caller removes afterwards. The plugin helpers
 * pair a file name with its XML entries, send them to a host and stamp each returned status with
 * that file. The static constructor fixes the named-pipe and HTTP admin addresses once, before the
 * class is first used.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Xml;
using System.Xml.XPath;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Config;
using BraviNo.FS.CyvaTor.DynamicHosting;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Interfaces;

namespace Bootstrap {
    internal static partial class HostAdminHelpers {

        /// <summary>
        /// Named-pipe address for the host admin endpoint, built in the static constructor from the
        /// machine name, the adminUrlFragment app setting and a fixed final segment.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly string AdminPipeAddress;

        /// <summary>
        /// The base URL from HostAdminSvcAllOps with "/HostAdmin" appended, set once in the static
        /// constructor.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly string HostAdminUrl;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int SharedCounter;

        /// <summary>
        /// Removes every log row that adminSvc's log table holds for host process pid; the process
        /// itself is not touched.
        /// </summary>
        internal static void DeleteProcessLogs(global::BraviNo.FS.CyvaTor.DynamicHosting.HostAdminSvcAll adminSvc, int pid) {
            adminSvc.logMgr.Value.logTable.DeleteLogsByHostProcessId(pid);
        }

        /// <summary>
        /// uri, svc and path form the key removed from _hostedServices, while url only addresses
        /// the host's admin client. The entry goes only if the tuple built here equals a stored one
        /// by Tuple's structural equality.
        /// </summary>
        internal static void StopHostedService(global::BraviNo.FS.CyvaTor.DynamicHosting.HostAdminSvcAll adminSvc, Uri uri, Uri url, string svc, string path, Unit unitVar0) {
            IHostAdmin iHostAdmin = HostAdminSvcOps.client(url.ToString());
            // If the host returns no details, First throws before Stop is ever called. A process
            // that has already exited, such as one that Stop ended, is not killed.
            ServiceDetails[] details = iHostAdmin.GetDetails();
            iHostAdmin.Stop();
            // The process ID comes from the details fetched before Stop, so it names the process
            // that was running the service.
            int pid = Enumerable.First<ServiceDetails>(details).ProcessEnvironment.ProcessID;
            // ProcessExists guards GetProcessById, which throws for an ID with no running process.
            if (ProcessExists(pid)) {
                Process process = Process.GetProcessById(pid);
                process.Kill();
            }
            var tuple = new Tuple<Uri, string, string>(uri, svc, path);
            adminSvc._hostedServices.Remove(tuple);
        }

        /// <summary>
        /// Builds a copy of r whose file is replaced by file, keeping the plugin name, enabled and
        /// loaded flags and message.
        /// </summary>
        internal static PluginStatus WithFile(string file, PluginStatus r) {
            return new PluginStatus(file, r.PluginName, r.IsEnabled, r.IsLoaded, r.Message);
        }

        /// <summary>
        /// Any exception from GetProcessById counts as no such process; the Process object is
        /// discarded and only the lookup result matters. An ID whose process has ended returns
        /// false.
        /// </summary>
        internal static bool ProcessExists(int procId) {
            bool exists;
            try {
                Process.GetProcessById(procId);
                exists = true;
            } catch (Exception) {
                exists = false;
            }
            return exists;
        }

        #region internal classes

        /// <summary>
        /// Delegates the test of whether manifest entry pl serves svc to
        /// PluginManifestOps.serviceMatchedFilter. PluginServiceCheck and PluginServiceSelector
        /// carry the same logic.
        /// </summary>
        [Serializable]
        internal class PluginServiceFilter : FSharpFunc<global::BraviNo.FS.CyvaTor.Config.Plugins, bool> {

            public string svc;

            internal PluginServiceFilter(string svc) {
                this.svc = svc;
            }

            override public bool Invoke(global::BraviNo.FS.CyvaTor.Config.Plugins pl) {
                return PluginManifestOps.serviceMatchedFilter(svc, pl);
            }

        }
        /// <summary>
        /// Exact, case-sensitive ordinal match of a host's reported ServiceName against svc.
        /// ServiceNameCheck performs the same test.
        /// </summary>
        [Serializable]
        internal class ServiceNameMatcher : FSharpFunc<ServiceDetails, bool> {

            public string svc;

            internal ServiceNameMatcher(string svc) {
                this.svc = svc;
            }

            override public bool Invoke(ServiceDetails d) {
                return string.Equals(d.ServiceName, svc);
            }

        }
        /// <summary>
        /// Same test as PluginServiceFilter: whether pl matches svc according to
        /// serviceMatchedFilter.
        /// </summary>
        [Serializable]
        internal class PluginServiceCheck : FSharpFunc<global::BraviNo.FS.CyvaTor.Config.Plugins, bool> {

            public string svc;

            internal PluginServiceCheck(string svc) {
                this.svc = svc;
            }

            override public bool Invoke(global::BraviNo.FS.CyvaTor.Config.Plugins pl) {
                return PluginManifestOps.serviceMatchedFilter(svc, pl);
            }

        }
        /// <summary>
        /// Like ServiceNameMatcher, true only when ServiceName equals svc ordinally; null equals
        /// only null.
        /// </summary>
        [Serializable]
        internal class ServiceNameCheck : FSharpFunc<ServiceDetails, bool> {

            public string svc;

            internal ServiceNameCheck(string svc) {
                this.svc = svc;
            }

            override public bool Invoke(ServiceDetails d) {
                return string.Equals(d.ServiceName, svc);
            }

        }
        /// <summary>
        /// Projects a plugin XML entry to its File. PluginFileProjector and PluginFileName do the
        /// same.
        /// </summary>
        [Serializable]
        internal class PluginFileSelector : FSharpFunc<PluginXmlData, string> {

            internal PluginFileSelector() {

            }

            override public string Invoke(PluginXmlData t) {
                return t.File;
            }

        }
        [Serializable]
        internal class PluginFileProjector : FSharpFunc<PluginXmlData, string> {

            internal PluginFileProjector() {

            }

            override public string Invoke(PluginXmlData t) {
                return t.File;
            }

        }
        /// <summary>
        /// True for entries whose File equals file exactly and case-sensitively, so "a.xml" and
        /// "A.xml" count as different files.
        /// </summary>
        [Serializable]
        internal class PluginFileMatcher : FSharpFunc<PluginXmlData, bool> {

            public string file;

            internal PluginFileMatcher(string file) {
                this.file = file;
            }

            override public bool Invoke(PluginXmlData p) {
                return string.Equals(p.File, file);
            }

        }
        /// <summary>
        /// Turns one file name into a listing of that file's XML elements, drawn from plugs.
        /// </summary>
        internal class PluginListingBuilder : FSharpFunc<string, PluginListing> {

            public PluginXmlData[] plugs;

            internal PluginListingBuilder(PluginXmlData[] plugs) {
                this.plugs = plugs;
            }

            override public PluginListing Invoke(string file) {
                XmlElement[] contents;
                // Entries keep their order in plugs, so contents lists the elements in that order.
                // A file with no entries yields an empty array, not an error.
                PluginXmlData[] fileEntries = ArrayModule.Filter<PluginXmlData>(new PluginFileMatcher(file), plugs);
                if (fileEntries == null) {
                    throw new ArgumentNullException("array");
                }
                contents = new XmlElement[fileEntries.Length];
                for (int i = 0; i < fileEntries.Length; i++) {
                    contents[i] = fileEntries[i].Content;
                }
                return new PluginListing(file, contents, false);
            }

        }
        /// <summary>
        /// Asks the host behind a tracked entry for its details and checks whether it runs process
        /// id. Each call is a remote request, and an exception from a failing host reaches the
        /// caller instead of yielding false.
        /// </summary>
        [Serializable]
        internal class ProcessIdMatcher : FSharpFunc<Tuple<Uri, string, string>, bool> {

            public int id;

            internal ProcessIdMatcher(int id) {
                this.id = id;
            }

            override public bool Invoke(Tuple<Uri, string, string> tupledArg) {
                Uri adminUri = tupledArg.Item1;
                IHostAdmin admin = HostAdminSvcOps.client(adminUri.ToString());
                ServiceDetails[] details = admin.GetDetails();
                // FirstOrDefault gives null when the host reports no services, and the next check
                // turns that into false instead of an exception.
                ServiceDetails serviceDetails = Enumerable.FirstOrDefault<ServiceDetails>(details);
                if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<object>(serviceDetails, null)) {
                    return false;
                }
                return serviceDetails.ProcessEnvironment.ProcessID == id;
            }

        }
        [Serializable]
        internal class ServiceLocationMatcher : FSharpFunc<Tuple<Uri, string, string>, bool> {

            public string adminUrl;

            public string svcType;

            public string path;

            internal ServiceLocationMatcher(string adminUrl, string svcType, string path) {
                this.adminUrl = adminUrl;
                this.svcType = svcType;
                this.path = path;
            }

            override public bool Invoke(Tuple<Uri, string, string> tupledArg) {
                Uri entryUri = tupledArg.Item1;
                string entrySvcType = tupledArg.Item2;
                string entryPath = tupledArg.Item3;
                bool urlAndTypeMatch;
                // The URI is compared through its ToString text, so adminUrl matches only in the
                // form Uri renders it.
                if (string.Equals(entryUri.ToString(), adminUrl)) {
                    urlAndTypeMatch = string.Equals(entrySvcType, svcType);
                } else {
                    urlAndTypeMatch = false;
                }
                if (urlAndTypeMatch) {
                    return string.Equals(entryPath.ToLowerInvariant(), path.ToLowerInvariant());
                }
                return false;
            }

        }
        [Serializable]
        internal class PluginServiceSelector : FSharpFunc<global::BraviNo.FS.CyvaTor.Config.Plugins, bool> {

            public string svc;

            internal PluginServiceSelector(string svc) {
                this.svc = svc;
            }

            override public bool Invoke(global::BraviNo.FS.CyvaTor.Config.Plugins pl) {
                return PluginManifestOps.serviceMatchedFilter(svc, pl);
            }

        }
        /// <summary>
        /// Keeps entries whose File equals uniqueFile; PluginGroupBuilder uses it to collect one
        /// file's entries.
        /// </summary>
        [Serializable]
        internal class UniquePluginFileMatcher : FSharpFunc<PluginXmlData, bool> {

            public string uniqueFile;

            internal UniquePluginFileMatcher(string uniqueFile) {
                this.uniqueFile = uniqueFile;
            }

            override public bool Invoke(PluginXmlData px) {
                return string.Equals(px.File, uniqueFile);
            }

        }
        /// <summary>
        /// Pairs a file name with its entries from pluginsXmlData, giving the (file, entries) shape
        /// that PluginLoader takes.
        /// </summary>
        internal class PluginGroupBuilder : FSharpFunc<string, Tuple<string, System.Collections.Generic.IEnumerable<PluginXmlData>>> {

            public PluginXmlData[] pluginsXmlData;

            internal PluginGroupBuilder(PluginXmlData[] pluginsXmlData) {
                this.pluginsXmlData = pluginsXmlData;
            }

            override public Tuple<string, System.Collections.Generic.IEnumerable<PluginXmlData>> Invoke(string uniqueFile) {
                // SeqModule.Filter is lazy: the array is scanned when the sequence is enumerated,
                // not here, and each enumeration scans it again.
                return new Tuple<string, System.Collections.Generic.IEnumerable<PluginXmlData>>(uniqueFile, SeqModule.Filter<PluginXmlData>(new UniquePluginFileMatcher(uniqueFile), pluginsXmlData));
            }

        }
        /// <summary>
        /// Returns its argument unchanged, for use where a string projection is needed.
        /// </summary>
        [Serializable]
        internal class IdentityString : FSharpFunc<string, string> {

            internal IdentityString() {

            }

            override public string Invoke(string px) {
                return px;
            }

        }
        [Serializable]
        internal class PluginFileName : FSharpFunc<PluginXmlData, string> {

            internal PluginFileName() {

            }

            override public string Invoke(PluginXmlData px) {
                return px.File;
            }

        }
        /// <summary>
        /// Loads one file's plugins into the host reached through client and reports one status per
        /// plugin.
        /// </summary>
        [Serializable]
        internal class PluginLoader : FSharpFunc<Tuple<string, System.Collections.Generic.IEnumerable<PluginXmlData>>, PluginStatus[]> {

            public IHostAdmin client;

            internal PluginLoader(IHostAdmin client) {
                this.client = client;
            }

            override public PluginStatus[] Invoke(Tuple<string, System.Collections.Generic.IEnumerable<PluginXmlData>> tupledArg) {
                string file = tupledArg.Item1;
                System.Collections.Generic.IEnumerable<PluginXmlData> entries = tupledArg.Item2;
                PluginStatus[] statuses;
                XmlElement[] contents;
                // The entries are materialised once, so a lazy sequence such as
                // PluginGroupBuilder's is enumerated a single time, and their XML elements are
                // sent in that order.
                PluginXmlData[] entryArray = SeqModule.ToArray<PluginXmlData>(entries);
                if (entryArray == null) {
                    throw new ArgumentNullException("array");
                }
                contents = new XmlElement[entryArray.Length];
                for (int i = 0; i < entryArray.Length; i++) {
                    contents[i] = entryArray[i].Content;
                }
                // Remote call to the host; whatever it throws propagates to the caller.
                statuses = client.LoadPlugins(file, contents);
                if (statuses == null) {
                    throw new ArgumentNullException("array");
                }
                // Each returned status is rebuilt by WithFile so that it names its source file.
                // For example, file "a.xml" with two statuses gives two statuses with file
                // "a.xml", whatever file value the host set.
                PluginStatus[] stamped = new PluginStatus[statuses.Length];
                for (int i = 0; i < statuses.Length; i++) {
                    stamped[i] = WithFile(file, statuses[i]);
                }
                return stamped;
            }

        }
        /// <summary>
        /// Case-insensitive match on the hosted service's path. A null Path throws from
        /// ToLowerInvariant, and HasPathPredicate's test excludes that case.
        /// </summary>
        [Serializable]
        internal class HostedPathMatcher : FSharpFunc<HostedServiceDetails, bool> {

            public string path;

            internal HostedPathMatcher(string path) {
                this.path = path;
            }

            override public bool Invoke(HostedServiceDetails h) {
                return string.Equals(h.ServiceDetails.Path.ToLowerInvariant(), path.ToLowerInvariant());
            }

        }
        /// <summary>
        /// True for hosted services with a non-empty path; null and "" both give false.
        /// </summary>
        [Serializable]
        internal class HasPathPredicate : FSharpFunc<HostedServiceDetails, bool> {

            internal HasPathPredicate() {

            }

            override public bool Invoke(HostedServiceDetails h) {
                return !string.IsNullOrEmpty(h.ServiceDetails.Path);
            }

        }
        /// <summary>
        /// Maps a HostArtifact record to an IHostArtifact through HostArtifactOps.create, copying
        /// its fields and the host process credentials.
        /// </summary>
        [Serializable]
        internal class HostArtifactConverter : FSharpFunc<HostArtifact, IHostArtifact> {

            internal HostArtifactConverter() {

            }

            override public IHostArtifact Invoke(HostArtifact artifact) {
                // The timestamp is the local DateTime.Now at conversion, not a time taken from the
                // artifact.
                return HostArtifactOps.create(artifact.GroupName, artifact.ServiceID, artifact.ServiceName, artifact.ServiceFullName, artifact.ServiceVersion, artifact.Contract, artifact.Path, artifact.ConfigFullPath, DateTime.Now, artifact.HostProcessIdentity.Username, artifact.HostProcessIdentity.Password, artifact.HostProcessIdentity.Domain, artifact.IsREST, artifact.RuntimeVersion);
            }

        }
        [Serializable]
        internal partial class UriMatcher : FSharpFunc<Tuple<Uri, string, string>, bool> {

            /// <summary>
            /// Selects tracked entries whose admin URI equals uri by Uri's own equality. The
            /// comparison goes through static object.Equals, so a null on either side does not
            /// throw.
            /// </summary>
            public Uri uri;

            internal UriMatcher(Uri uri) {
                this.uri = uri;
            }

            public override bool Invoke(Tuple<Uri, string, string> t) {
                return Equals(t.Item1, uri);
            }

        }
        /// <summary>
        /// Fetches all log entries from the host behind an entry when that host runs process
        /// procID; otherwise it gives None.
        /// </summary>
        [Serializable]
        internal class ProcessLogFetcher : FSharpFunc<Tuple<Uri, string, string>, FSharpOption<LogEntry[]>> {

            public int procID;

            internal ProcessLogFetcher(int procID) {
                this.procID = procID;
            }

            override public FSharpOption<LogEntry[]> Invoke(Tuple<Uri, string, string> tupledArg) {
                Uri adminUri = tupledArg.Item1;
                IHostAdmin admin = HostAdminSvcOps.client(adminUri.ToString());
                ServiceDetails[] details = admin.GetDetails();
                // First throws InvalidOperationException when the host reports no services. The
                // process ID is taken from the first reported service only.
                if (Enumerable.First<ServiceDetails>(details).ProcessEnvironment.ProcessID == procID) {
                    return FSharpOption<LogEntry[]>.Some(admin.GetAll(Enumerable.First<ServiceDetails>(details).ProcessEnvironment.ProcessID));
                }
                // Null is F#'s None for option types, so a Choose over these results skips hosts
                // that do not match.
                return null;
            }

        }
        /// <summary>
        /// Selects entries at admin URI uri whose service type passes svcfilter. ServiceNameEquals
        /// and AlwaysTrue both fit as svcfilter, for one named service or for every service at the
        /// URI.
        /// </summary>
        [Serializable]
        internal class UriServiceFilter : FSharpFunc<Tuple<Uri, string, string>, bool> {

            public Uri uri;

            public FSharpFunc<string, bool> svcfilter;

            internal UriServiceFilter(Uri uri, FSharpFunc<string, bool> svcfilter) {
                this.uri = uri;
                this.svcfilter = svcfilter;
            }

            override public bool Invoke(Tuple<Uri, string, string> tupledArg) {
                Uri entryUri = tupledArg.Item1;
                string entrySvc = tupledArg.Item2;
                // URIs are compared ignoring case through ToString.
                if (string.Equals(entryUri.ToString().ToLowerInvariant(), uri.ToString().ToLowerInvariant())) {
                    return svcfilter.Invoke(entrySvc);
                }
                return false;
            }

        }
        /// <summary>
        /// Ordinal, case-sensitive equality with svcName.
        /// </summary>
        [Serializable]
        internal class ServiceNameEquals : FSharpFunc<string, bool> {

            public string svcName;

            internal ServiceNameEquals(string svcName) {
                this.svcName = svcName;
            }

            override public bool Invoke(string s) {
                return string.Equals(s, svcName);
            }

        }
        /// <summary>
        /// Accepts any service name, including null.
        /// </summary>
        [Serializable]
        internal class AlwaysTrue : FSharpFunc<string, bool> {

            internal AlwaysTrue() {

            }

            override public bool Invoke(string s) {
                return true;
            }

        }
        /// <summary>
        /// Matches service type exactly and path after trimming surrounding whitespace on both
        /// sides, still case-sensitively, and ignores the URI. Example: (" Orders", " /api ") fails
        /// on type, while ("Orders", " /api ") matches svcType "Orders" and path "/api" but not
        /// "/API".
        /// </summary>
        [Serializable]
        internal class ServiceTypePathMatcher : FSharpFunc<Tuple<Uri, string, string>, bool> {

            public string svcType;

            public string path;

            internal ServiceTypePathMatcher(string svcType, string path) {
                this.svcType = svcType;
                this.path = path;
            }

            override public bool Invoke(Tuple<Uri, string, string> tupledArg) {
                string entrySvcType = tupledArg.Item2;
                string entryPath = tupledArg.Item3;
                if (string.Equals(entrySvcType, svcType)) {
                    return string.Equals(entryPath.Trim(), path.Trim());
                }
                return false;
            }

        }
        /// <summary>
        /// Matches a host-reported service by ServiceName against svcType and by Path, both
        /// exactly, with no trimming or case folding, unlike ServiceTypePathMatcher.
        /// </summary>
        [Serializable]
        internal class ServiceDetailsMatcher : FSharpFunc<ServiceDetails, bool> {

            public string svcType;

            public string path;

            internal ServiceDetailsMatcher(string svcType, string path) {
                this.svcType = svcType;
                this.path = path;
            }

            override public bool Invoke(ServiceDetails details) {
                if (string.Equals(details.ServiceName, svcType)) {
                    return string.Equals(details.Path, path);
                }
                return false;
            }

        }
        [Serializable]
        internal partial class HostedServiceLookup : FSharpFunc<Tuple<Uri, string, string>, FSharpOption<HostedServiceDetails>> {

            /// <summary>
            /// Indices of _hostedServices entries whose host could not be reached. They are filled
            /// during the lookup and shared with the caller, which owns the list.
            /// </summary>
            public System.Collections.Generic.List<int> toBeRemoved;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public global::BraviNo.FS.CyvaTor.DynamicHosting.HostAdminSvcAll adminSvc;

            internal HostedServiceLookup(System.Collections.Generic.List<int> toBeRemoved, global::BraviNo.FS.CyvaTor.DynamicHosting.HostAdminSvcAll adminSvc) {
                this.toBeRemoved = toBeRemoved;
                this.adminSvc = adminSvc;
            }

            /// <summary>
            /// Maps a tracked (admin URI, service type, path) entry to the host's details for that
            /// service. It gives Some when the host lists a service with that name and exact path,
            /// and None when it lists none.
            /// </summary>
            override public FSharpOption<HostedServiceDetails> Invoke(Tuple<Uri, string, string> tupledArg) {
                Uri adminUri = tupledArg.Item1;
                string svcType = tupledArg.Item2;
                string path = tupledArg.Item3;
                FSharpOption<HostedServiceDetails> found;
                try {
                    IHostAdmin admin = HostAdminSvcOps.client(adminUri.ToString());
                    // TryFind returns the first matching service in the host's list, and any later
                    // match is ignored.
                    FSharpOption<ServiceDetails> first = ArrayModule.TryFind<ServiceDetails>(new ServiceDetailsMatcher(svcType, path), admin.GetDetails());
                    if (first != null) {
                        found = FSharpOption<HostedServiceDetails>.Some(new HostedServiceDetails(adminUri.ToString(), first.Value));
                    } else {
                        found = null;
                    }
                } catch (Exception) {
                    // A failed call to the host's admin endpoint lands here, and that host is then
                    // treated as unreachable.
                    FSharpOption<int> indexById;
                    // This entry itself is recorded, by its position in _hostedServices. The
                    // caller must remove these indices after enumeration finishes, because
                    // changing the collection while Choose walks it would break the walk. The
                    // indices are only valid until _hostedServices changes.
                    indexById = SeqModule.TryFindIndex<Tuple<Uri, string, string>>(FSharpFunc<Tuple<Uri, string, string>, bool>.FromConverter(t => t.Equals(tupledArg)), this.adminSvc._hostedServices);
                    // TryFindIndex compares tuples by value, so with duplicate entries the index
                    // of the first equal one is recorded.
                    if (indexById != null) {
                        toBeRemoved.Add(indexById.Value);
                    }
                    found = null;
                }
                return found;
            }

        }
        #endregion

        static HostAdminHelpers() {
            AdminPipeAddress = string.Format("net.pipe://{0}{1}/0D11DDDB-F1C6-45DD-BB22-D8EE0AA05223", Environment.MachineName, ConfigurationManager.AppSettings["adminUrlFragment"]);
            HostAdminUrl = string.Format("{0}/{1}", HostAdminSvcAllOps.baseUrl, "HostAdmin");
        }
        /// <summary>
        /// Queries every tracked host and returns details for the services that are still
        /// reachable, in _hostedServices order.
        /// </summary>
        internal static HostedServiceDetails[] GetHostedServiceDetails(global::BraviNo.FS.CyvaTor.DynamicHosting.HostAdminSvcAll adminSvc, System.Collections.Generic.List<int> toBeRemoved) {
            var hostedServices = adminSvc._hostedServices;
            // ToArray forces the lazy Choose, so every remote call runs and toBeRemoved is
            // complete before this returns. Removing an index shifts later ones down, so the
            // recorded indices stay correct only if they are removed from highest to lowest.
            return SeqModule.ToArray<HostedServiceDetails>(SeqModule.Choose<Tuple<Uri, string, string>, HostedServiceDetails>(new HostedServiceLookup(toBeRemoved, adminSvc), hostedServices));
        }
    }
}
