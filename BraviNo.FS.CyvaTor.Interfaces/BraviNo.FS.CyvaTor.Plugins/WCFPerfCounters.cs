using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace BraviNo.FS.CyvaTor.Plugins
{
    /// <summary>Reads the WCF performance counters (categories ServiceModel*) of this machine.</summary>
    public interface IWCFPerfCounterReader
    {
        IEnumerable<PerformanceCounterCategory> GetServiceModelCategories();
        IEnumerable<string> GetInstanceNames(PerformanceCounterCategory c);
        /// <summary>The counters of one instance, as PerformanceCounter[].</summary>
        object GetCounter(PerformanceCounterCategory c, string instance);
    }

    public static class WCFPerfCountersOps
    {
        sealed class Reader : IWCFPerfCounterReader
        {
            public IEnumerable<PerformanceCounterCategory> GetServiceModelCategories()
            {
                // Off Windows, Mono's categories stand in for the ServiceModel ones.
                if (System.Environment.OSVersion.Platform != System.PlatformID.Win32NT) return Stubs.PerfCounters.ServiceModelCategories();
                return PerformanceCounterCategory.GetCategories().Where(c => c.CategoryName.StartsWith("ServiceModel"));
            }

            public IEnumerable<string> GetInstanceNames(PerformanceCounterCategory c)
            {
                return c.GetInstanceNames();
            }

            public object GetCounter(PerformanceCounterCategory c, string instance)
            {
                return c.GetCounters(instance);
            }
        }

        /// <summary>A reader for the service svcName; the caller picks the service's instances by name.</summary>
        public static IWCFPerfCounterReader reader(string svcName)
        {
            return new Reader();
        }
    }
}
