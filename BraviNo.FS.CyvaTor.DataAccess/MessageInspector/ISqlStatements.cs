/*
 * Declares the statements the message inspector store runs, each given as a pair of SQL text and
 * its parameter names. It adds them to the table check statement inherited from
 * ITableCheckSqlStatement.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;

namespace BraviNo.FS.CyvaTor.DataAccess.MessageInspector
{
  public interface ISqlStatements : ITableCheckSqlStatement
  {
    Tuple<string, FSharpList<string>> InsertRow { get; }

    Tuple<string, FSharpList<string>> GetMessagesByHostProcessId { get; }

    Tuple<string, FSharpList<string>> GetMessagesByMessageId { get; }

    Tuple<string, FSharpList<string>> GetRequestsByHostProcessId { get; }

    Tuple<string, FSharpList<string>> GetAllProcessIds { get; }

    Tuple<string, FSharpList<string>> DeleteLogsByHostProcessId { get; }

    Tuple<string, FSharpList<string>> CountRows { get; }
  }
}
