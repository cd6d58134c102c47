/*
 * Creates and tears down isolated AppDomains for hosted services. Create validates its arguments,
 * builds a shadow-copying domain rooted at the given directory, then instantiates
 * DomainInitializer inside it through CreateTypeInDomain and has it configure database logging; if
 * that step fails the new domain is unloaded before the exception reaches the caller.
 */
using System;
using System.Security.Policy;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.DataAccess;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
  public static partial class DomainManager
  {
    internal static object CreateInstanceInDomain(AppDomain d, string assemblyFile, string typeName)
    {
      // The assembly file is resolved against the executable's directory, not the new domain's
      // base, and the object is created in domain d and unwrapped for this side.
      return d.CreateInstanceFromAndUnwrap(System.IO.Path.Combine(BraviNo.FS.CyvaTor.Common.Utils.exePath, assemblyFile), typeName);
    }

    /// <summary>
    /// Always throws; the generic return type lets it stand where a value of any type is expected.
    /// </summary>
    internal static T ThrowIfNullOrEmpty<T>(string argName)
    {
      string message = argName + " cannot be null or empty";
      throw new ArgumentException(message, argName);
    }

    /// <summary>
    /// Checks run in the order domainName, rootDir, privateBinPath, so only the first empty one is
    /// reported; rootDir must also exist on disk, and configFileName is not checked.
    /// </summary>
    internal static void ValidateDomainArguments<T>(string domainName, string rootDir, T configFileName, 
      string privateBinPath)
    {
      if (String.IsNullOrEmpty(domainName))
      {
        ThrowIfNullOrEmpty<Unit>("domainName");
      }
      else
      {
        if (String.IsNullOrEmpty(rootDir))
        {
          ThrowIfNullOrEmpty<Unit>("rootDir");
        }
        else
        {
          if (String.IsNullOrEmpty(privateBinPath))
          {
            ThrowIfNullOrEmpty<Unit>("privateBinPath");
          }
          else
          {
            if (!System.IO.Directory.Exists(rootDir))
            {
              string message = rootDir + "does not exist";
              throw new ArgumentException(message, "rootDir");
            }
          }
        }
      }
    }

    /// Domain manager instance.
    public static IAppDomainManager domainMgr
    {
      get
      {
        return Bootstrap.DomainManagerHolder.Instance;
      }
    }

    [Serializable]
    internal sealed class AppDomainManagerImpl : IAppDomainManager
    {
      public AppDomain Create(string domainName, string rootDir, string configFileName, string privateBinPath,
        string dbProv, string tsqlConString)
      {
        ValidateDomainArguments(domainName, rootDir, configFileName, privateBinPath);
        var domainSetup = new AppDomainSetup();
        domainSetup.ShadowCopyFiles = "true";
        domainSetup.ApplicationBase = rootDir;
        domainSetup.ConfigurationFile = configFileName;
        domainSetup.PrivateBinPath = privateBinPath;
        // A random number makes application names differ between domains, for example App12345 and
        // App987.
        domainSetup.ApplicationName = "App" + new Random().Next().ToString();
        // Shadow copying rootDir means assemblies are loaded from copies, so the files in rootDir
        // are not locked while the domain runs.
        domainSetup.ShadowCopyDirectories = rootDir;
        domainSetup.PrivateBinPathProbe = null;
        var domain = AppDomain.CreateDomain(domainName, null, domainSetup);
        try
        {
          // execute in domain the dynamic assembly setup routine to configure the logger
          var initializer = ((IAppDomainManager)this).CreateTypeInDomain<DomainInitializer>(domain,
            "BraviNo.FS.CyvaTor.DynamicHosting.dll", "BraviNo.FS.CyvaTor.DynamicHosting.DomainInitializer");

          // Logging to the database is configured inside the new domain, so failures here happen
          // before the caller gets the domain; the domain is then unloaded.
          initializer.Setup(dbProv, tsqlConString);
        }
        catch
        {
          AppDomain.Unload(domain);
          throw;
        }
        return domain;
      }

      public T CreateTypeInDomain<T>(AppDomain d, string assm, string typ)
      {
        return (T)DomainManager.CreateInstanceInDomain(d, assm, typ);
      }

      public void Unload(AppDomain d)
      {
        Logger.logWarn(string.Format("Unloading {0} domain", d));
        AppDomain.Unload(d);
      }
    }
  }
}
