/*
 * Supplies the SQL Server statements for the recent-paths table. It reuses the ANSI text for the
 * reads and the delete, and defines its own insert, table creation and existence check.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace BraviNo.FS.CyvaTor.DataAccess.RecentPaths {
    [Serializable]
    public class TSqlStatement : ISqlStatements {
        internal ISqlStatements ansi;
        /// <summary>
        /// Fixed to RecentPaths in the constructor, and spliced into the text of the TableExist
        /// query.
        /// </summary>
        internal string tableName;
        public TSqlStatement() {
            this.ansi = new AnsiSqlStatement();
            this.tableName = "RecentPaths";
        }
        string ITableCheckSqlStatement.TableName {
            get {
                return this.tableName;
            }
        }
        Tuple<string, FSharpList<string>> ISqlStatements.GetAllPaths {
            get {
                return this.ansi.GetAllPaths;
            }
        }
        Tuple<string, FSharpList<string>> ISqlStatements.GetAllPathsOnThisServer {
            get {
                return this.ansi.GetAllPathsOnThisServer;
            }
        }
        /// <summary>
        /// ID is an IDENTITY column that SQL Server fills itself, so the three values land by
        /// position in Path, MachineName and CreatedDate.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.InsertRow {
            get {
                return new Tuple<string, FSharpList<string>>("INSERT INTO RecentPaths VALUES( @path,@machineName,@dtNow)", FSharpList<string>.Cons("@path", FSharpList<string>.Cons("@machineName", FSharpList<string>.Cons("@dtNow", FSharpList<string>.Empty))));
            }
        }
        Tuple<string, FSharpList<string>> ISqlStatements.DeleteLogsByPathAndMachineName {
            get {
                return this.ansi.DeleteLogsByPathAndMachineName;
            }
        }
        /// <summary>
        /// There is no existence guard, so running this against an existing table raises an error.
        /// TableExist is the matching check.
        /// </summary>
        string ITableCheckSqlStatement.CreateTable {
            get {
                return @"            
                    CREATE TABLE [dbo].[RecentPaths](
	                    [ID] [int] IDENTITY(1,1) NOT NULL,
	                    [Path] [VARCHAR](500) NULL,
	                    [MachineName] [varchar](500) NULL,
	                    [CreatedDate] [datetime] NULL,
                     CONSTRAINT [PK_RecentPaths] PRIMARY KEY CLUSTERED 
                    (
	                    [ID] ASC
                    )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                    ) ON [PRIMARY]
                ";
            }
        }
        /// <summary>
        /// Looks the table up in the dbo schema and returns the text 'true' or 'false' as a single
        /// value, not a boolean.
        /// </summary>
        string ITableCheckSqlStatement.TableExist {
            get {
                return @"                    
                IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND  TABLE_NAME = '" + this.tableName + @"'))
	                BEGIN
                        SELECT 'true'
                    END
                ELSE
                    BEGIN
                        SELECT 'false'
                    END
                    ";
            }
        }
    }
}
