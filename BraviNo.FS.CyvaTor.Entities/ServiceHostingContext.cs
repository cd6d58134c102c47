using System;

namespace BraviNo.FS.CyvaTor.Entities
{
    public partial class ServiceHostingContext
    {
        internal static int maxThreads;

        static ServiceHostingContext()
        {
            // The default Lazy mode builds exactly one instance, on first use, even across
            // threads.
            _instance = new Lazy<ServiceHostingContext>(() => new ServiceHostingContext());
            maxThreads = 10;
        }
    }
}
