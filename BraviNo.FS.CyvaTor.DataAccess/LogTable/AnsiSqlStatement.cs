/*
 * Supplies the SQLite text for the Log table, each statement paired with its parameter names for a
 * caller to bind. The selects and deletes filter on HostProcessID, LogLevel or ID. Table creation
 * is guarded by IF NOT EXISTS, while TableExist answers 'false' without querying.
 */
namespace BraviNo.FS.CyvaTor.DataAccess.LogTable {
    using System;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;

    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class AnsiSqlStatement : ISqlStatements {
        public AnsiSqlStatement() {
        }

        string ITableCheckSqlStatement.TableName {
            get { return "Log"; }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetErrorsAfter {
            get {
                return new Tuple<string, FSharpList<string>>(
                    "SELECT * FROM Log WHERE LogLevel = 'Error' AND ID > @id ORDER BY ID ASC",
                    ListModule.OfArray(new[] { "@id" }));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.InsertRow {
            get {
                return new Tuple<string, FSharpList<string>>(
                    "INSERT INTO Log VALUES(NULL, @procId,@logLevel,@msg, @dtNow,@procName,@domainName)",
                    ListModule.OfArray(new[] { "@procName", "@procId", "@logLevel", "@msg", "@dtNow", "@domainName" }));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetLogsByHostProcessId {
            get {
                return new Tuple<string, FSharpList<string>>(
                    "SELECT * FROM Log WHERE HostProcessID = @hostProcId",
                    ListModule.OfArray(new[] { "@hostProcId" }));
            }
        }

        /// <summary>
        /// One row per distinct HostProcessID.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.GetAllProcessIds {
            get {
                return new Tuple<string, FSharpList<string>>(
                    "SELECT DISTINCT(HostProcessID) FROM Log",
                    FSharpList<string>.Empty);
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetErrorLogsByHostProcessId {
            get {
                return new Tuple<string, FSharpList<string>>(
                    "SELECT * FROM Log WHERE HostProcessID = @hostProcId AND LogLevel = 'Error'",
                    ListModule.OfArray(new[] { "@hostProcId" }));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetWarningLogsByHostProcessId {
            get {
                return new Tuple<string, FSharpList<string>>(
                    "SELECT * FROM Log WHERE HostProcessID = @hostProcId AND LogLevel = 'Warning'",
                    ListModule.OfArray(new[] { "@hostProcId" }));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.DeleteLogsByHostProcessId {
            get {
                return new Tuple<string, FSharpList<string>>(
                    "DELETE FROM Log WHERE HostProcessID = @hostProcId",
                    ListModule.OfArray(new[] { "@hostProcId" }));
            }
        }

        /// <summary>
        /// No filter and no parameters: removes every row.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.DeleteAllLogs {
            get {
                return new Tuple<string, FSharpList<string>>(
                    "DELETE FROM Log",
                    FSharpList<string>.Empty);
            }
        }

        /// <summary>
        /// HostProcessID is NOT NULL, so every insert must supply a process id.
        /// </summary>
        string ITableCheckSqlStatement.CreateTable {
            get {
                return "\r\n                CREATE TABLE IF NOT EXISTS [Log] (\r\n                [ID] INTEGER  NOT NULL PRIMARY KEY AUTOINCREMENT,\r\n                [HostProcessID] INTEGER  NOT NULL,\r\n                [LogLevel] TEXT  NULL,\r\n                [LogMessage] TEXT  NULL,\r\n                [CreatedDate] VARCHAR(30)  NULL,\r\n                [ProcessName] VARCHAR(30)  NULL,\r\n                [DomainName] TEXT  NULL\r\n                )\r\n            ";
            }
        }

        string ITableCheckSqlStatement.TableExist {
            get { return "SELECT 'false'"; }
        }
    }
}
