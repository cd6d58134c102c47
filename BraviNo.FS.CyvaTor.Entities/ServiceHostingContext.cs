/*
 * Gives the internal static maxThreads field its starting value of 10.
 */
using System;

namespace BraviNo.FS.CyvaTor.Entities
{
    public partial class ServiceHostingContext
    {
        internal static int maxThreads;

        static ServiceHostingContext()
        {
            maxThreads = 10;
        }
    }
}
