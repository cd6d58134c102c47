using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SQLite;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace BraviNo.FS.CyvaTor.DataAccess
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class DBManagerOps
    {
        /// <summary>
        /// The manager for a (provider, connection string) pair, one per pair and process:
        /// SQLite for "System.Data.SQLite" (any case), SQL Server for any other provider.
        /// </summary>
        public static FSharpFunc<Tuple<string, string>, IDBManager> getDbMgr
        {
            get { return Bootstrap.DbManagerLookup.ManagerByConnection; }
        }

        [Serializable]
        internal class DbManagerFactory : FSharpFunc<Tuple<string, string>, IDBManager>
        {
            public override IDBManager Invoke(Tuple<string, string> provAndConString)
            {
                if (SqlTypeProvider.isUsingSQLite(provAndConString.Item1))
                    return new SQLiteDbManager(provAndConString.Item2);
                return new SqlDbManager(provAndConString.Item2);
            }
        }

        /// <summary>
        /// Runs each command on its own pooled connection, opened and closed around it, with the
        /// named arguments as parameters (null as DBNull).
        /// </summary>
        [Serializable]
        internal abstract class DbManager : IDBManager
        {
            protected readonly string conString;

            protected DbManager(string conString)
            {
                this.conString = conString;
            }

            protected abstract DbConnection connect();

            T run<T>(string sql, FSharpList<Tuple<string, object>> namedArgs, Func<DbCommand, T> f)
            {
                using (DbConnection con = connect())
                using (DbCommand cmd = con.CreateCommand())
                {
                    con.Open();
                    cmd.CommandText = sql;
                    foreach (Tuple<string, object> arg in namedArgs)
                    {
                        DbParameter p = cmd.CreateParameter();
                        p.ParameterName = arg.Item1;
                        p.Value = arg.Item2 ?? DBNull.Value;
                        cmd.Parameters.Add(p);
                    }
                    return f(cmd);
                }
            }

            public FSharpOption<object> ExecuteScalar(string sql, FSharpList<Tuple<string, object>> namedArgs)
            {
                object v = run(sql, namedArgs, cmd => cmd.ExecuteScalar());
                return v == null || v is DBNull ? null : FSharpOption<object>.Some(v);
            }

            public int ExecuteNonQuery(string sql, FSharpList<Tuple<string, object>> namedArgs)
            {
                return run(sql, namedArgs, cmd => cmd.ExecuteNonQuery());
            }

            /// <summary>Runs the statement now and drops its row count.</summary>
            public void ExecuteNonQueryAsync(string sql, FSharpList<Tuple<string, object>> namedArgs)
            {
                ExecuteNonQuery(sql, namedArgs);
            }

            /// <summary>The rows of the last result set, in untyped columns holding the provider's values.</summary>
            public FSharpOption<DataTable> GetDataTable(string sql, FSharpList<Tuple<string, object>> namedArgs)
            {
                return FSharpOption<DataTable>.Some(run(sql, namedArgs, cmd =>
                {
                    var dt = new DataTable();
                    using (DbDataReader r = cmd.ExecuteReader())
                    {
                        for (int i = 0; i < r.FieldCount; i++) dt.Columns.Add(r.GetName(i), typeof(object));
                        while (r.Read())
                        {
                            var values = new object[r.FieldCount];
                            r.GetValues(values);
                            dt.Rows.Add(values);
                        }
                    }
                    return dt;
                }));
            }

            public virtual void CompressDb()
            {
            }

            /// <summary>Connections live only as long as a command, so there is nothing to open or close here.</summary>
            public void Close()
            {
            }

            public void Setup()
            {
            }

            public Tuple<bool, string> Ping()
            {
                try
                {
                    using (DbConnection con = connect()) con.Open();
                    return Tuple.Create(true, "");
                }
                catch (Exception ex)
                {
                    return Tuple.Create(false, ex.Message);
                }
            }
        }

        [Serializable]
        internal sealed class SQLiteDbManager : DbManager
        {
            internal SQLiteDbManager(string conString) : base(conString)
            {
            }

            // The native SQLite library beside the programs, also for domains that shadow-copy System.Data.SQLite.
            static SQLiteDbManager()
            {
                Stubs.StandIns.MapNative("SQLite.Interop.dll", BraviNo.FS.CyvaTor.Common.Utils.exePath);
            }

            protected override DbConnection connect()
            {
                // No command joins an ambient transaction: each runs on its own.
                return new SQLiteConnection(new SQLiteConnectionStringBuilder(conString) { Enlist = false }.ConnectionString);
            }

            public override void CompressDb()
            {
                ExecuteNonQuery("VACUUM", FSharpList<Tuple<string, object>>.Empty);
            }
        }

        [Serializable]
        internal sealed class SqlDbManager : DbManager
        {
            internal SqlDbManager(string conString) : base(conString)
            {
            }

            protected override DbConnection connect()
            {
                return new SqlConnection(conString);
            }
        }
    }
}
