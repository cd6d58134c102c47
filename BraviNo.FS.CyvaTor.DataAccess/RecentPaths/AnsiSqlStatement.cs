/*
 * Supplies the SQLite form of the recent-paths statements. Each one is the SQL text paired with
 * its parameter names, in the order the values must be given.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace BraviNo.FS.CyvaTor.DataAccess.RecentPaths {
    [Serializable]
    public class AnsiSqlStatement : ISqlStatements {
        public AnsiSqlStatement() {
        }
        string ITableCheckSqlStatement.TableName {
            get {
                return "RecentPaths";
            }
        }
        Tuple<string, FSharpList<string>> ISqlStatements.GetAllPaths {
            get {
                return new Tuple<string, FSharpList<string>>("SELECT * FROM RecentPaths", FSharpList<string>.Empty);
            }
        }
        Tuple<string, FSharpList<string>> ISqlStatements.GetAllPathsOnThisServer {
            get {
                return new Tuple<string, FSharpList<string>>("SELECT * FROM RecentPaths WHERE MachineName = @machineName", FSharpList<string>.Cons("@machineName", FSharpList<string>.Empty));
            }
        }
        /// <summary>
        /// VALUES is positional over ID, Path, MachineName and CreatedDate. Passing NULL for ID
        /// lets SQLite's AUTOINCREMENT assign it.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.InsertRow {
            get {
                return new Tuple<string, FSharpList<string>>("INSERT INTO RecentPaths VALUES(NULL, @path,@machineName,@dtNow)", FSharpList<string>.Cons("@path", FSharpList<string>.Cons("@machineName", FSharpList<string>.Cons("@dtNow", FSharpList<string>.Empty))));
            }
        }
        Tuple<string, FSharpList<string>> ISqlStatements.DeleteLogsByPathAndMachineName {
            get {
                return new Tuple<string, FSharpList<string>>("DELETE FROM RecentPaths WHERE Path = @path AND MachineName = @machineName ", FSharpList<string>.Cons("@path", FSharpList<string>.Cons("@machineName", FSharpList<string>.Empty)));
            }
        }
        /// <summary>
        /// IF NOT EXISTS means running this again leaves an existing table untouched.
        /// </summary>
        string ITableCheckSqlStatement.CreateTable {
            get {
                return @"
                CREATE TABLE IF NOT EXISTS [RecentPaths] (
                [ID] INTEGER  NOT NULL PRIMARY KEY AUTOINCREMENT,
                [Path] Text  NOT NULL,
                [MachineName] VARCHAR(100)  NULL,
                [CreatedDate] TEXT  NULL)
                ";
            }
        }
        /// <summary>
        /// Always answers 'false', so this check reports the table as absent even when it exists.
        /// The guarded CREATE above copes with an existing table.
        /// </summary>
        string ITableCheckSqlStatement.TableExist {
            get {
                return "SELECT 'false'";
            }
        }
    }
}
