using System;
using System.IO;
using System.Collections.Generic;
using BraviNo.FS.CyvaTor.Interfaces;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
  public interface IHostLoader
  {
    /// <summary>
    /// Loads the service artifacts of group groupName from the files in path, searching as
    /// searchOption directs.
    /// </summary>
    ILoadResult LoadDir(string groupName, string path, SearchOption searchOption);
    ILoadResult LoadDirWithConfig(string groupName, string path, string cfgFilename);
    /// <summary>
    /// Hosts the given artifacts in a named domain rooted at rootDir and returns a service address.
    /// </summary>
    Uri HostService(string domainName, string rootDir, IEnumerable<IHostArtifact> artifact);
  }
}
