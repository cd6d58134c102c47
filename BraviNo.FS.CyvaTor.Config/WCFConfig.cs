namespace BraviNo.FS.CyvaTor.Config
{
  using Microsoft.FSharp.Core;
  using System;
  
  /// <summary>
  /// Helper functions for locating portions of a WCF configuration file
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class WCFConfig
  {
    /// <summary>
    /// Create the XPath to find the endpoints for a service by name
    /// </summary>
    /// <param name="svc">Service name</param>
    /// <returns>XPath string</returns>
    public static string serviceEndpointXpath(string svc)
    {
      // The name is placed inside single quotes with no escaping, so a name containing an
      // apostrophe yields an invalid XPath. Example: "Svc.Repo" gives
      // service[@name='Svc.Repo']/endpoint, which selects every endpoint element of that service.
      return string.Format("/configuration/system.serviceModel/services/service[@name='{0}']/endpoint", svc);
    }
    
    /// <summary>
    /// Create the Xpath to find the base address for a service by name
    /// </summary>
    /// <param name="svc">Service name</param>
    /// <returns>XPath string</returns>
    public static string serviceBaseAddrXpath(string svc)
    {
      // Selects the baseAddress attribute of each add element under host/baseAddresses, so a
      // service with several base addresses returns several nodes rather than one.
      return string.Format("/configuration/system.serviceModel/services/service[@name='{0}']/host/baseAddresses/add/@baseAddress", svc);
    }
  }
  
  /// <summary>
  /// Interface for classes which generate WCF configuration files at runtime
  /// </summary>
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public interface IWCFConfigTemplate
  {
    /// <summary>
    /// Generate config file contents.
    /// </summary>
    /// <param name="contract">Name of the contract (generally the name of the DB Repo object)</param>
    /// <param name="className">Name of the class which implements the contract associated with the generated config file</param>
    /// <param name="isREST">Whether the contract uses REST or SOAP</param>
    string GetConfig(string contract, string className, bool isREST);
    
    /// <summary>
    /// Write the configuration to a new file
    /// </summary>
    /// <param name="fullPath">Full path and filename to write config to</param>
    /// <param name="content">Content of the configuration file to write</param>
    void WriteToFile(string fullPath, string content);
  }
  
  /// <summary>
  /// Logging level
  /// </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public enum LogLevel
  {
    /// <summary>
    /// XmlEnum pins the serialized text to the member name, so renaming a member does not change
    /// existing XML files.
    /// </summary>
    [System.Xml.Serialization.XmlEnum(Name="Info")]
    Info = 1,
    [System.Xml.Serialization.XmlEnum(Name="Verbose")]
    Verbose = 2,
    [System.Xml.Serialization.XmlEnum(Name="Warning")]
    Warning = 3,
    [System.Xml.Serialization.XmlEnum(Name="Error")]
    Error = 4,
  }
  
  /// <summary>
  /// Filter matching type
  /// </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public enum MatchType
  {
    /// <summary>
    /// Values start at 1, so a zero or default value matches no member.
    /// </summary>
    ExactMatch = 1,
    Regex = 2,
  }
}
