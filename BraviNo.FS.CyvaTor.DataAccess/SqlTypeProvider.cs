/*
 * Decides from a provider name whether the SQLite provider is in use.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Data.SQLite;
using BraviNo.FS.CyvaTor.Entities;


namespace BraviNo.FS.CyvaTor.DataAccess
{
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class SqlTypeProvider
  {
    public static bool isUsingSQLite(string provName)
    {
      // A null or empty name throws rather than returning false. A whitespace-only name passes
      // this check and yields false.
      if (string.IsNullOrEmpty(provName))
      {
        throw new Exception("appSettings/add/@dbProvider is invalid!");
      }
      // The comparison trims and lower-cases the name first, so " System.Data.SQLite " gives true.
      return String.Equals(
        provName.Trim().ToLowerInvariant(),
        "system.data.sqlite");
    }

  }
}
