/*
 * Builds the read-only record a plugin gets for the service it is matched to. create returns it
 * typed as IMatchedService, so callers outside this assembly cannot reach MatchedServiceInfo.
 */
using System;

namespace BraviNo.FS.CyvaTor.Plugins
{
    /// <summary>
    /// Factory that exposes the service a plugin is matched to only through IMatchedService.
    /// </summary>
    public static class MatchedServiceOps
    {
        public static IMatchedService create(string group, string svcName, string svcVersion, string path)
        {
            return new MatchedServiceInfo(group, svcName, svcVersion, path);
        }

        /// <summary>
        /// Serializable lets the record be copied by value across a serialization boundary; private
        /// setters fix its four values at construction.
        /// </summary>
        [Serializable]
        internal sealed class MatchedServiceInfo : IMatchedService
        {
            public MatchedServiceInfo(string group, string svcName, string svcVersion, string path)
            {
                Group = group;
                ServiceName = svcName;
                ServiceVersion = svcVersion;
                Directory = path;
            }

            public string Group { get; private set; }
            public string ServiceName { get; private set; }
            public string ServiceVersion { get; private set; }
            public string Directory { get; private set; }
        }
    }
}
