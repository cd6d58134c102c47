/*
 * Contract for creating an AppDomain with logging configured, creating objects inside it, and
 * unloading it.
 */
using System;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
  public interface IAppDomainManager
  {
    AppDomain Create(string domainName, string rootDir, string configFileName, string privateBinPath, string dbProv, string tsqlConString);
    T CreateTypeInDomain<T>(AppDomain d, string assm, string typ);
    void Unload(AppDomain d);
  }
}
