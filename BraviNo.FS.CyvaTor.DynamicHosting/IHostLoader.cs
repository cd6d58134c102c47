using System;
using System.IO;
using System.Collections.Generic;
using BraviNo.FS.CyvaTor.Interfaces;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
  public interface IHostLoader
  {
    /// <summary>
    /// Loads service artifacts from files in dir that match pattern, searching as opt directs.
    /// </summary>
    ILoadResult LoadDir(string dir, string pattern, SearchOption opt);
    ILoadResult LoadDirWithConfig(string dir, string path, string cfgFilename);
    /// <summary>
    /// Hosts the given artifacts in a named domain rooted at rootDir and returns a service address.
    /// </summary>
    Uri HostService(string domainName, string rootDir, IEnumerable<IHostArtifact> artifact);
  }
}
