/*
 * Exposes the remote type loader's full type name and assembly file name, read from
 * Bootstrap.ServiceDiscovery each time a property is accessed.
 */
namespace BraviNo.FS.CyvaTor.DynamicHosting
{
    public static class RemoteTypeLoaderOps
    {
        public static string typeFullName
        {
            get { return Bootstrap.ServiceDiscovery.RemoteTypeLoaderFullName; }
        }

        public static string typeAssembly
        {
            get { return Bootstrap.ServiceDiscovery.LoaderAssemblyFileName; }
        }
    }
}
