/*
 * Supplies the SQL Server statements for the stored service config table through ISqlStatements.
 * The reads, the delete and the update are taken from an AnsiSqlStatement held in a field, so both
 * sets share that SQL text and parameter order. Only the insert, the create script and the
 * existence check are written here. StoredServiceConfigTableOps hands an instance to DBHelper
 * together with the ANSI set.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace BraviNo.FS.CyvaTor.DataAccess.StoredServiceConfig {
    /// <summary>
    /// SQL Server statements for stored configs. Only the insert and the schema differ from the
    /// ANSI set.
    /// </summary>
    [Serializable]
    public class TSqlStatement : ISqlStatements {
        /// <summary>
        /// The ANSI set builds a new tuple on every property read, so each delegated property here
        /// also returns a fresh tuple.
        /// </summary>
        internal ISqlStatements ansi;
        /// <summary>
        /// Serves as TableName and is also placed inside the TableExist query text.
        /// </summary>
        internal string tableName;
        public TSqlStatement() {
            this.ansi = new AnsiSqlStatement();
            this.tableName = "StoredServiceConfig";
        }
        string ITableCheckSqlStatement.TableName {
            get {
                return this.tableName;
            }
        }
        /// <summary>
        /// The ANSI query uses @-named parameters, which SQL Server also accepts, so the text is
        /// reused unchanged.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.GetConfigByID {
            get {
                return this.ansi.GetConfigByID;
            }
        }
        Tuple<string, FSharpList<string>> ISqlStatements.GetAllStoredConfig {
            get {
                return this.ansi.GetAllStoredConfig;
            }
        }
        Tuple<string, FSharpList<string>> ISqlStatements.GetConfigByServiceAndVersion {
            get {
                return this.ansi.GetConfigByServiceAndVersion;
            }
        }
        Tuple<string, FSharpList<string>> ISqlStatements.DeleteByID {
            get {
                return this.ansi.DeleteByID;
            }
        }
        /// <summary>
        /// The VALUES list leaves out ID because it is an IDENTITY column here, while the SQLite
        /// insert passes NULL for it. The eight parameter names are in the same order as in the
        /// ANSI insert.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.InsertRow {
            get {
                // OUTPUT INSERTED.ID returns the new identity as a one-row result, standing in for
                // the SQLite last_insert_rowid() call.
                return new Tuple<string, FSharpList<string>>("INSERT INTO StoredServiceConfig OUTPUT INSERTED.ID VALUES(@svcName,@svcVersion,@svcQualifed, @content, @desc, @savedBy, @dtNow, @updatedDate)", FSharpList<string>.Cons("@svcName", FSharpList<string>.Cons("@svcVersion", FSharpList<string>.Cons("@svcQualifed", FSharpList<string>.Cons("@content", FSharpList<string>.Cons("@desc", FSharpList<string>.Cons("@savedBy", FSharpList<string>.Cons("@dtNow", FSharpList<string>.Cons("@updatedDate", FSharpList<string>.Empty)))))))));
            }
        }
        Tuple<string, FSharpList<string>> ISqlStatements.UpdateRow {
            get {
                return this.ansi.UpdateRow;
            }
        }
        /// <summary>
        /// This script has no IF NOT EXISTS, unlike the SQLite one, so it fails on a table that
        /// already exists. The two date columns are datetime here rather than VARCHAR(30).
        /// </summary>
        string ITableCheckSqlStatement.CreateTable {
            get {
                return @"            
                    CREATE TABLE [dbo].[StoredServiceConfig](
	                    [ID] [int] IDENTITY(1,1) NOT NULL,
	                    [ServiceName] [varchar](100) NULL,
	                    [ServiceVersion] [varchar](30) NULL,
	                    [ServiceAssemblyQualifiedName] [ntext] NULL,
	                    [ConfigContent] [ntext] NULL,
	                    [Description] [ntext] NULL,
	                    [SavedBy] [ntext] NULL,
	                    [CreatedDate] [datetime] NULL,
	                    [UpdatedDate] [datetime] NULL,
                     CONSTRAINT [PK_StoredServiceConfig] PRIMARY KEY CLUSTERED 
                    (
	                    [ID] ASC
                    )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                    ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
                ";
            }
        }
        /// <summary>
        /// Gives a single row holding the text 'true' or 'false', and looks only in the dbo schema.
        /// </summary>
        string ITableCheckSqlStatement.TableExist {
            get {
                // The table name is concatenated into the query, so it must stay the constant set
                // in the constructor.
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
