/*
 * Carries one hosted-service record as an immutable object. All thirteen values arrive together in
 * the constructor and are kept in internal fields that nothing in this class reassigns. Six of
 * them are exposed through read-only properties.
 */
namespace BraviNo.FS.CyvaTor.DataAccess {
    using System;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;

    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class CurrentServiceDTO {
        internal int id;
        internal string adminUrl;
        internal string stat;
        internal string svcFullName;
        internal DateTime lastHB;
        internal string path;
        internal string msg;
        internal DateTime dateHosted;
        internal int hostProcId;
        internal string group;
        internal string repoLocation;
        internal string uId;
        internal string svcAssemblyFile;

        /// <summary>
        /// Arguments are stored as given, with no null checks or validation, so a null adminUrl or
        /// path comes back unchanged from the matching property.
        /// </summary>
        public CurrentServiceDTO(int id, string adminUrl, string stat, string svcFullName, DateTime lastHB, string path, string msg, DateTime dateHosted, int hostProcId, string group, string repoLocation, string uId, string svcAssemblyFile) {
            this.id = id;
            this.adminUrl = adminUrl;
            this.stat = stat;
            this.svcFullName = svcFullName;
            this.lastHB = lastHB;
            this.path = path;
            this.msg = msg;
            this.dateHosted = dateHosted;
            this.hostProcId = hostProcId;
            this.group = group;
            this.repoLocation = repoLocation;
            this.uId = uId;
            this.svcAssemblyFile = svcAssemblyFile;
        }
        public int ID { get { return this.id; } }
        public string AdminUrl { get { return this.adminUrl; } }
        /// <summary>
        /// Returns svcFullName; there is no separate short-name field behind this property.
        /// </summary>
        public string ServiceName { get { return this.svcFullName; } }
        public string Path { get { return this.path; } }
        public int HostProcessID { get { return this.hostProcId; } }
        public string ServiceAssemblyFile { get { return this.svcAssemblyFile; } }
    }
}
