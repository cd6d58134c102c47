namespace BraviNo.FS.CyvaTor.DataAccess {
    using System;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;

    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class MyDB {
        /// <summary>
        /// Path of this repository's SQLite database file, filled in by SQLiteDBList.Setup.
        /// </summary>
        internal global::BraviNo.FS.CyvaTor.Common.Readonly<string> _dbFile;
        internal FSharpFunc<Tuple<string, string>, global::BraviNo.FS.CyvaTor.DataAccess.IDBManager> DbManagerFactory;

        internal MyDB() {
            this._dbFile = new global::BraviNo.FS.CyvaTor.Common.Readonly<string>();
            this.DbManagerFactory = global::BraviNo.FS.CyvaTor.DataAccess.DBManagerOps.getDbMgr;
        }

        /// <summary>
        /// Every read goes through the factory again and nothing is cached here; the factory keeps
        /// one manager per connection string, so each call for this file gets the same one. Pooling
        /// is on.
        /// </summary>
        public global::BraviNo.FS.CyvaTor.DataAccess.IDBManager DbMgr {
            get {
                string connectionString = string.Format("Data Source = {0};Pooling=true", this._dbFile.Value);
                return this.DbManagerFactory.Invoke(new Tuple<string, string>("System.Data.SQLite", connectionString));
            }
        }
    }
}
