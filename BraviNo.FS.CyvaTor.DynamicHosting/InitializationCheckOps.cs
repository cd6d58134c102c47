/*
 * Checks that the host process can start, covering configuration, required files, the database
 * provider, the license and the local host database. Callers reach one shared
 * InitializationChecker through the checker property. CheckConfiguration reads every appSettings
 * pair lazily through ConfigPairSequence and keeps the incomplete pairs as errors. It then passes
 * that error list through CheckFiles and CheckDatabaseProvider, each of which appends its own
 * (name, message) pairs, and a non-empty result becomes a ValidationException. CheckDatabase
 * prepares a working copy of host.db under the application data path and sets up database logging.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Collections;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;
using BraviNo.FS.CyvaTor.Common;
using System.Collections;
using BraviNo.FS.CyvaTor.Entities;
using System.Xml.XPath;
using System.Configuration;
using BraviNo.FS.CyvaTor.DataAccess;
using System.IO;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class InitializationCheckOps
  {
    [CompilationMapping(SourceConstructFlags.Value)]
    public static IInitializationCheck checker
    {
      get
      {
        // Returns the shared instance from Bootstrap.InitializationHolder instead of creating one
        // per access.
        return Bootstrap.InitializationHolder.Checker;
      }
    }

    /// <summary>
    /// Pairs each required file in the executable's directory with an existence check and an error,
    /// keeps the pairs whose check fails, and appends their errors after the incoming ones.
    /// Example: if the agreement is present and License.lic is absent, the result is errors
    /// followed by ("License.lic", "License.lic file is missing.").
    /// </summary>
    internal static FSharpList<Tuple<string, string>> CheckFiles(FSharpList<Tuple<string, string>> errors)
    {
      string agreementPath = Path.Combine(Utils.exePath, "LicenseAgreement.rtf") ;
      string licensePath = Path.Combine(Utils.exePath,"License.lic");
      InitializationCheckOps.AgreementFileExists agreementExists = new InitializationCheckOps.AgreementFileExists(agreementPath);
      Tuple<string, string> agreementError = new Tuple<string, string>("LicenseAgreement.rtf", "LicenseAgreement.rtf file is missing.");
      InitializationCheckOps.LicenseFileExists licenseExists = new InitializationCheckOps.LicenseFileExists(licensePath);
      Tuple<string, string> licenseError = new Tuple<string, string>("License.lic", "License.lic file is missing.") ;
      return Operators.op_Append(errors, ListModule.Map<Tuple<FSharpFunc<Unit, bool>, Tuple<string, string>>, Tuple<string, string>>((FSharpFunc<Tuple<FSharpFunc<Unit, bool>, Tuple<string, string>>, Tuple<string, string>>) new InitializationCheckOps.ErrorPairSelector(), ListModule.Filter<Tuple<FSharpFunc<Unit, bool>, Tuple<string, string>>>((FSharpFunc<Tuple<FSharpFunc<Unit, bool>, Tuple<string, string>>, bool>) new InitializationCheckOps.MissingFileFilter(), FSharpList<Tuple<FSharpFunc<Unit, bool>, Tuple<string, string>>>.Cons(new Tuple<FSharpFunc<Unit, bool>, Tuple<string, string>>(agreementExists, agreementError), FSharpList<Tuple<FSharpFunc<Unit, bool>, Tuple<string, string>>>.Cons(new Tuple<FSharpFunc<Unit, bool>, Tuple<string, string>>(licenseExists, licenseError), FSharpList<Tuple<FSharpFunc<Unit, bool>, Tuple<string, string>>>.Empty)))));
    }

    /// <summary>
    /// SQLite needs no further checks. Any other provider must have a non-empty connection string
    /// and a database manager whose Ping reports success in Item1; failing either appends one pair
    /// keyed by the provider name. The ping runs only after the string check passes.
    /// </summary>
    internal static FSharpList<Tuple<string, string>> CheckDatabaseProvider(FSharpList<Tuple<string, string>> errors)
    {
      if (!string.Equals(DBHelper.dbProviderName, "System.Data.SQLite"))
      {
        if (string.IsNullOrEmpty(DBHelper.tsqlConString))
          return Operators.op_Append<Tuple<string, string>>(errors, FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>(DBHelper.dbProviderName, "When DbProvider is not System.Data.SQLite, the connection string is required"), FSharpList<Tuple<string, string>>.Empty));
        if (!DBManagerOps.getDbMgr.Invoke(new Tuple<string, string>(DBHelper.dbProviderName, DBHelper.tsqlConString)).Ping().Item1)
          return Operators.op_Append<Tuple<string, string>>(errors, FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>(DBHelper.dbProviderName, "When the DbProvider is not System.Data.SQLite, the connection string is required"), FSharpList<Tuple<string, string>>.Empty));
        return errors;
      }
      return errors;
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class InitializationChecker : IInitializationCheck
    {
      public InitializationChecker()
      {
      }

      public void CheckLicense()
      {
        // The returned license is discarded, so only what GetLicense does or throws matters here.
        LicenseDataOps.LicenseDataSource.GetLicense();
      }

      public void CheckConfiguration()
      {
        try
        {
          string[] cfgKeys = ConfigurationManager.AppSettings.AllKeys;
          // Each item is (key, AppSettings[key]). Values are read as the sequence is consumed, and
          // ToList forces the whole sequence here.
          FSharpList<Tuple<string, string>> settings = SeqModule.ToList<Tuple<string, string>>(new InitializationCheckOps.ConfigPairSequence(cfgKeys, null, null, 0, null));
          // IncompletePairFilter keeps pairs with an empty key or value, and EmptyValueMarker
          // prefixes both parts with "{empty}:". A setting "Port" with no value therefore becomes
          // ("{empty}:Port", "{empty}:").
          FSharpList<Tuple<string, string>> list = ListModule.Map<Tuple<string, string>, Tuple<string, string>>(new InitializationCheckOps.EmptyValueMarker(), ListModule.Filter<Tuple<string, string>>(new InitializationCheckOps.IncompletePairFilter(), settings));
          // File errors are appended after configuration errors, and provider errors after those.
          var errors = InitializationCheckOps.CheckDatabaseProvider(InitializationCheckOps.CheckFiles(list));
          if (errors.Length > 0)
            throw new ValidationException(errors);
        }
        catch (Exception ex)
        {
          // This catch also receives the ValidationException thrown above. Every failure is
          // written to the event log under source "CyvaTor" and thrown again as a single
          // ("config", text) pair, where text is the full exception string.
          System.Diagnostics.EventLog.WriteEntry("CyvaTor", ex.ToString());
          throw new ValidationException(FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("config", ex.ToString()), FSharpList<Tuple<string, string>>.Empty));
        }
      }

      public void CheckDatabase(string procName)
      {
        // The working copy lives under the application data path; the copy beside the executable
        // only seeds it.
        var hostDbPath = Path.Combine(Utils.appDataPath, "host.db");
        var hostDbPathOrig = Path.Combine(Utils.exePath, "host.db");
        // The directory must exist before File.Copy, which throws if the target folder is missing
        // or the seed file is absent.
        Utils.createDir(Utils.appDataPath);
        // An existing working copy is kept as it is, so its data survives restarts.
        if (!File.Exists(hostDbPath))
          File.Copy(hostDbPathOrig, hostDbPath);

        FileInfo fileInfo = new System.IO.FileInfo(hostDbPath);
        // Setting Normal clears attributes such as ReadOnly that the copied file may carry.
        fileInfo.Attributes = FileAttributes.Normal;

        // Logging is set up only after the database file is in place, and it is tagged with the
        // caller's process name and this process's id.
        DataAccess.Logger.setup(DataAccess.DbLogWriter.writer(procName, DBHelper.dbProviderName, DBHelper.tsqlConString, System.Diagnostics.Process.GetCurrentProcess().Id));
      }

      public bool IsRegistered()
      {
        // Reads the license again on each call; nothing is cached.
        return LicenseDataOps.LicenseDataSource.GetLicense().IsRegistered;
      }
    }

    [Serializable]
    internal class EmptyValueMarker : FSharpFunc<Tuple<string, string>, Tuple<string, string>>
    {
      internal EmptyValueMarker()
      {
      }

      public override Tuple<string, string> Invoke(Tuple<string, string> tupledArg)
      {
        string key = tupledArg.Item1;
        string value = tupledArg.Item2;
        return new Tuple<string, string>("{empty}:" + key, "{empty}:" + value);
      }
    }

    [Serializable]
    internal class IncompletePairFilter : FSharpFunc<Tuple<string, string>, bool>
    {
      internal IncompletePairFilter()
      {
      }

      /// <summary>
      /// Returns true for pairs that count as errors, meaning a null or empty key or a null or
      /// empty value.
      /// </summary>
      public override bool Invoke(Tuple<string, string> tupledArg)
      {
        string key = tupledArg.Item1;
        string value = tupledArg.Item2;
        if (string.IsNullOrEmpty(key))
          return true;
        return string.IsNullOrEmpty(value);
      }
    }

    [Serializable]
    internal class AgreementFileExists : FSharpFunc<Unit, bool>
    {
      public string agreement;

      internal AgreementFileExists(string agreement)
      {
        this.agreement = agreement;
      }

      public override bool Invoke(Unit unitVar0)
      {
        return File.Exists(agreement);
      }
    }

    [Serializable]
    internal class LicenseFileExists : FSharpFunc<Unit, bool>
    {
      public string licFile;

      internal LicenseFileExists(string licFile)
      {
        this.licFile = licFile;
      }

      public override bool Invoke(Unit unitVar0)
      {
        return File.Exists(this.licFile);
      }
    }

    [Serializable]
    internal class ErrorPairSelector : FSharpFunc<Tuple<FSharpFunc<Unit, bool>, Tuple<string, string>>, Tuple<string, string>>
    {
      internal ErrorPairSelector()
      {
      }

      /// <summary>
      /// Drops the existence check and keeps only the (file name, message) pair.
      /// </summary>
      public override Tuple<string, string> Invoke(Tuple<FSharpFunc<Unit, bool>, Tuple<string, string>> tupledArg)
      {
        Tuple<string, string> error = tupledArg.Item2;
        return error;
      }
    }

    [Serializable]
    internal class MissingFileFilter : FSharpFunc<Tuple<FSharpFunc<Unit, bool>, Tuple<string, string>>, bool>
    {
      internal MissingFileFilter()
      {
      }

      public override bool Invoke(Tuple<FSharpFunc<Unit, bool>, Tuple<string, string>> tupledArg)
      {
        FSharpFunc<Unit, bool> exists = tupledArg.Item1;
        // The file system is probed here, while the list is filtered. The result is true when the
        // file is missing, which keeps that entry's error.
        return !exists.Invoke((Unit) null);
      }
    }

    /// <summary>
    /// Lazily yields appSettings keys as (key, value) pairs, driven by a numeric State: 0 is fresh,
    /// 2 means the enumerator was just obtained, 3 means an item was just yielded, and 4 means
    /// finished. GenerateNext returns 1 after setting LastGenerated and 0 at the end.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class ConfigPairSequence : GeneratedSequenceBase<Tuple<string, string>>
    {
      public string[] cfgKeys;
      public string Key;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<string> keyEnumerator;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int State;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Tuple<string, string> current;

      public ConfigPairSequence(string[] cfgKeys, string key, IEnumerator<string> keyEnumerator, int state, Tuple<string, string> current)
      {
        this.cfgKeys= cfgKeys;
        this.Key = key;
        this.keyEnumerator = keyEnumerator;
        this.State = state;
        this.current = current;
      }

      public override int GenerateNext(ref IEnumerable<Tuple<string, string>> next)
      {
        // Once the sequence has finished, further calls yield nothing.
        if (this.State == 4)
        {
          this.current = null;
          return 0;
        }
        if (this.State != 2)
        {
          // From state 3 the previous Key is cleared before advancing. From state 0 the key
          // enumerator is created over cfgKeys on the first call.
          if (this.State == 3)
          {
            this.Key = null;
          }
          else
          {
            this.keyEnumerator = ((IEnumerable<string>) this.cfgKeys).GetEnumerator();
            this.State = 2;
          }
          if (this.keyEnumerator.MoveNext())
          {
            this.Key = this.keyEnumerator.Current;
            this.State = 3;
            // The value is looked up at this moment, so an empty setting gives an empty value
            // here, which IncompletePairFilter later catches.
            this.current = new Tuple<string, string>(this.Key, ConfigurationManager.AppSettings[this.Key]);
            return 1;
          }
        }
        // Reached when the keys run out or when GenerateNext is entered in state 2. The enumerator
        // is disposed and cleared.
        this.State = 4;
        LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<string>>(this.keyEnumerator);
        this.keyEnumerator = null;
        this.current = null;
        return 0;
      }

      public override void Close()
      {
        // Disposes the key enumerator only when State is neither 1 nor 4; in every case State ends
        // at 4.
        if (this.State != 1 && this.State != 4)
        {
          this.State = 4;
          LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<string>>(this.keyEnumerator);
        }
        this.State = 4;
        this.current = null;
      }

      public override bool CheckClose
      {
        get
        {
          return this.State != 1 && this.State != 4;
        }
      }

      [DebuggerNonUserCode]
      public override Tuple<string, string> LastGenerated
      {
        get
        {
          return this.current;
        }
      }

      [DebuggerNonUserCode]
      public override IEnumerator<Tuple<string, string>> GetFreshEnumerator()
      {
        // Each enumeration starts a new instance in state 0 over the same keys, so AppSettings
        // values are read anew every time.
        return new InitializationCheckOps.ConfigPairSequence(this.cfgKeys, null, null, 0, null);
      }
    }
  }
}

namespace Bootstrap
{
  internal static class InitializationHolder
  {
    /// <summary>
    /// Static readonly, so the checker is constructed once, when the holder type initializes.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly BraviNo.FS.CyvaTor.DynamicHosting.IInitializationCheck Checker = (BraviNo.FS.CyvaTor.DynamicHosting.IInitializationCheck) new BraviNo.FS.CyvaTor.DynamicHosting.InitializationCheckOps.InitializationChecker();
  }
}
