/*
 * Keeps one MyDB per repository id, each tied to its SQLite file, behind a lazily created static
 * instance. Instance fails until static initialization has moved InitState to 2; Setup fills the
 * map from pairs of id and path, and Get and AllRepositories read it.
 */
namespace BraviNo.FS.CyvaTor.DataAccess {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;

    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class SQLiteDBList {
        internal global::BraviNo.FS.CyvaTor.Common.Readonly<Dictionary<string, global::BraviNo.FS.CyvaTor.DataAccess.MyDB>> instances;

        internal SQLiteDBList() {
            this.instances = new global::BraviNo.FS.CyvaTor.Common.Readonly<Dictionary<string, global::BraviNo.FS.CyvaTor.DataAccess.MyDB>>();
        }

        internal static System.Lazy<global::BraviNo.FS.CyvaTor.DataAccess.SQLiteDBList> _instance;

        internal static int InitState;

        static SQLiteDBList() {
            global::Bootstrap.SqliteDbListInitializer.InitTrigger = 0;
        }

        public static global::BraviNo.FS.CyvaTor.DataAccess.SQLiteDBList Instance {
            get {
                // A value below 2 means static initialization has not finished, and FailStaticInit
                // throws instead of returning a half-built instance.
                if (InitState < 2) {
                    LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return _instance.Value;
            }
        }

        public void Setup(Tuple<string, string>[] repoId_and_svcDbFullPath) {
            Dictionary<string, global::BraviNo.FS.CyvaTor.DataAccess.MyDB> dbs = new Dictionary<string, global::BraviNo.FS.CyvaTor.DataAccess.MyDB>();
            foreach (Tuple<string, string> entry in repoId_and_svcDbFullPath) {
                global::BraviNo.FS.CyvaTor.DataAccess.MyDB db = new global::BraviNo.FS.CyvaTor.DataAccess.MyDB();
                db._dbFile.SetOnce(entry.Item2);
                // Assignment through the indexer means a repeated id keeps the last path given;
                // for example, ('a', x) followed by ('a', y) leaves 'a' pointing at y.
                dbs[entry.Item1] = db;
            }
            this.instances.SetOnce(dbs);
        }

        public FSharpList<string> AllRepositories {
            get {
                return SeqModule.ToList<string>(new global::Bootstrap.SqliteDbListInitializer.InstanceKeySequence(this, null, null, 0, null));
            }
        }

        public global::BraviNo.FS.CyvaTor.DataAccess.MyDB Get(string repoName) {
            // An unknown repoName throws KeyNotFoundException from the dictionary indexer.
            return this.instances.Value[repoName];
        }
    }
}
