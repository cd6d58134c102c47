// Stands in for Windows' WCF performance-counter categories (ServiceModelService, ServiceModelEndpoint,
// ServiceModelOperation), which Mono's performance counters do not have: the WCF counter views are given
// the categories Mono has instead (processor, process, Mono's runtime and CLR counters, network), whose
// process instances Mono names "pid/process name".
using System.Collections.Generic;
using System.Diagnostics;

namespace Stubs
{
    public static class PerfCounters
    {
        /// <summary>The categories offered in place of the ServiceModel ones.</summary>
        public static IEnumerable<PerformanceCounterCategory> ServiceModelCategories()
        {
            return PerformanceCounterCategory.GetCategories();
        }
    }
}
