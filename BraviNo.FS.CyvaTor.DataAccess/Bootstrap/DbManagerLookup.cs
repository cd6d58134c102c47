/*
 * Builds one static lookup that turns a pair of strings into an IDBManager. It does this by
 * passing DbManagerFactory through Utils.memoize. The class also holds a writable integer field
 * that starts at zero.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using BraviNo.FS.CyvaTor.Common;

namespace Bootstrap
{
  internal static class DbManagerLookup
  {
    /// <summary>
    /// Because the field is static readonly, the wrapped function is built once, when the class is
    /// initialised. DebuggerBrowsable(Never) hides it from debugger variable windows.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<string, string>, global::BraviNo.FS.CyvaTor.DataAccess.IDBManager> ManagerByConnection = global::BraviNo.FS.CyvaTor.Common.Utils.memoize<global::System.Tuple<string, string>, global::BraviNo.FS.CyvaTor.DataAccess.IDBManager>(new global::BraviNo.FS.CyvaTor.DataAccess.DBManagerOps.DbManagerFactory());

    /// <summary>
    /// Unlike the lookup above, this field is mutable. It is also hidden from debugger windows.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static int InitTrigger = 0;
  }


}
