/*
 * Supplies the SQLite statements for stored service configurations. Each one is fresh SQL text
 * paired with its parameter names, in the order the values must be supplied. Reads fetch a
 * configuration by ID, by service name and version, or fetch all of them. Writes insert, update
 * and delete by ID. The create and existence statements serve the table check.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace BraviNo.FS.CyvaTor.DataAccess.StoredServiceConfig {
    [Serializable]
    public class AnsiSqlStatement : ISqlStatements {
        public AnsiSqlStatement() {
        }
        string ITableCheckSqlStatement.TableName {
            get {
                return "StoredServiceConfig";
            }
        }
        Tuple<string, FSharpList<string>> ISqlStatements.GetConfigByID {
            get {
                return new Tuple<string, FSharpList<string>>("SELECT * FROM StoredServiceConfig where ID = @id ", FSharpList<string>.Cons("@id", FSharpList<string>.Empty));
            }
        }
        Tuple<string, FSharpList<string>> ISqlStatements.GetAllStoredConfig {
            get {
                return new Tuple<string, FSharpList<string>>("SELECT * FROM StoredServiceConfig", FSharpList<string>.Empty);
            }
        }
        Tuple<string, FSharpList<string>> ISqlStatements.GetConfigByServiceAndVersion {
            get {
                return new Tuple<string, FSharpList<string>>("SELECT * FROM StoredServiceConfig WHERE ServiceName = @svcName AND ServiceVersion = @svcVersion", FSharpList<string>.Cons("@svcName", FSharpList<string>.Cons("@svcVersion", FSharpList<string>.Empty)));
            }
        }
        Tuple<string, FSharpList<string>> ISqlStatements.DeleteByID {
            get {
                return new Tuple<string, FSharpList<string>>("DELETE FROM StoredServiceConfig WHERE ID = @id", FSharpList<string>.Cons("@id", FSharpList<string>.Empty));
            }
        }
        /// <summary>
        /// NULL lets AUTOINCREMENT assign the ID, and the trailing SELECT last_insert_rowid()
        /// returns that new ID as LASTID from the same batch. The eight names follow the column
        /// order after ID, so the values must be supplied in that order.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.InsertRow {
            get {
                return new Tuple<string, FSharpList<string>>("INSERT INTO StoredServiceConfig VALUES(NULL,@svcName,@svcVersion,@svcQualifed, @content, @desc, @savedBy, @dtNow, @updatedDate); SELECT last_insert_rowid() as LASTID", FSharpList<string>.Cons("@svcName", FSharpList<string>.Cons("@svcVersion", FSharpList<string>.Cons("@svcQualifed", FSharpList<string>.Cons("@content", FSharpList<string>.Cons("@desc", FSharpList<string>.Cons("@savedBy", FSharpList<string>.Cons("@dtNow", FSharpList<string>.Cons("@updatedDate", FSharpList<string>.Empty)))))))));
            }
        }
        Tuple<string, FSharpList<string>> ISqlStatements.UpdateRow {
            get {
                // The service name, version, qualified name and creation date are left unchanged. The
                // parameters are listed in the order the values must be supplied, with @id last.
                return new Tuple<string, FSharpList<string>>("UPDATE StoredServiceConfig SET ConfigContent=@content, Description=@desc, SavedBy=@savedBy, UpdatedDate=@updatedDate WHERE ID = @id", FSharpList<string>.Cons("@content", FSharpList<string>.Cons("@desc", FSharpList<string>.Cons("@savedBy", FSharpList<string>.Cons("@updatedDate", FSharpList<string>.Cons("@id", FSharpList<string>.Empty))))));
            }
        }
        /// <summary>
        /// Both date columns are stored as VARCHAR(30) text, not as a date type. IF NOT EXISTS
        /// leaves an existing table untouched.
        /// </summary>
        string ITableCheckSqlStatement.CreateTable {
            get {
                return @"
                CREATE TABLE  IF NOT EXISTS [StoredServiceConfig] (
                [ID] INTEGER  PRIMARY KEY AUTOINCREMENT NULL,
                [ServiceName] VARCHAR(100)  NULL,
                [ServiceVersion] VARCHAR(30)  NULL,
                [ServiceAssemblyQualifiedName] TEXT  NULL,
                [ConfigContent] TEXT  NULL,
                [Description] TEXT  NULL,
                [SavedBy] TEXT NULL,
                [CreatedDate] VARCHAR(30)  NULL,
                [UpdatedDate] VARCHAR(30)  NULL
                  )
                ";
            }
        }
        /// <summary>
        /// Always answers 'false', so this check reports the table as absent. The guarded CREATE
        /// above handles a table that already exists.
        /// </summary>
        string ITableCheckSqlStatement.TableExist {
            get {
                return "SELECT 'false'";
            }
        }
    }
}
