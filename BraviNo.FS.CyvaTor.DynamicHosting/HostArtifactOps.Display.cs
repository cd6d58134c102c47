/*
 * Builds a HostArtifact from the values the admin console sends, passing each argument unchanged
 * and in the same order to the constructor.
 */
using BraviNo.FS.CyvaTor.Entities;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
  public static partial class HostArtifactOps
  {
    /// <summary>The artifact as the admin console sends it to the central host.</summary>
    public static HostArtifact createHostArtifact(string groupName, int svcId, string svcName, string svcFullName, string svcVersion,
      string contract, string path, string configFile, string user, string password, string domain, bool isRest, string runtimeVersion)
    {
      // No service host or install time is passed here, unlike the createWithHost call in
      // StartServiceHost.
      return new HostArtifact(groupName, svcId, svcName, svcFullName, svcVersion, contract, path, configFile, user, password, domain, isRest, runtimeVersion);
    }
  }
}
