/*
 * Wraps one IDBManager to read, insert, update and delete stored service configuration rows. The
 * constructor picks an ANSI or T-SQL statement set and a timestamp selector from the provider
 * name. Reads take statement text and parameter names from that set and go through getRows. Writes
 * hand this Table to query objects run by DBHelper. Rows come back as StoredServiceConfigDTO
 * arrays, which are empty when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Bootstrap;

namespace BraviNo.FS.CyvaTor.DataAccess.StoredServiceConfig
{
    [Serializable]
    public class Table
    {
        internal readonly IDBManager DbManager;

        internal readonly ISqlStatements sql;

        internal readonly FSharpFunc<object, FSharpFunc<object, object>> selectByDbProv;

        internal Table(IDBManager db, string dbProvider)
        {
            DbManager = db;
            // SQLite gets the ANSI statements, and every other provider gets the T-SQL ones.
            sql = SqlTypeProvider.isUsingSQLite(dbProvider) ? (ISqlStatements)new AnsiSqlStatement() : new TSqlStatement();
            selectByDbProv = new StoredServiceConfigQueries.SqlStatementSelector(dbProvider);
        }

        public StoredServiceConfigDTO GetConfigByID(int id)
        {
            Tuple<string, FSharpList<string>> statement = sql.GetConfigByID;
            FSharpList<string> parameters = statement.Item2;
            string sqlText = statement.Item1;
            // ListModule.Zip pairs the statement's parameter names with the single id value; it
            // throws if the statement declares any count of parameters other than one.
            StoredServiceConfigDTO[] result = getRows(sqlText, ListModule.Zip<string, object>(parameters, FSharpList<object>.Cons(id, FSharpList<object>.Empty)));
            if (result.Length == 0)
            {
                // A missing id throws ArgumentException here, whereas GetAllStoredConfig returns
                // an empty array.
                throw new ArgumentException(string.Format("The id {0} does not exist", id));
            }
            return result[0];
        }

        public StoredServiceConfigDTO[] GetAllStoredConfig()
        {
            Tuple<string, FSharpList<string>> statement = sql.GetAllStoredConfig;
            return getRows(statement.Item1, FSharpList<Tuple<string, object>>.Empty);
        }

        public int[] GetStoredConfigIds()
        {
            StoredServiceConfigDTO[] result = GetAllStoredConfig();
            if (result == null)
            {
                throw new ArgumentNullException("array");
            }

            // Ids are copied in the order GetAllStoredConfig returns the rows.
            int[] ids = new int[result.Length];
            for (int i = 0; i < result.Length; i++)
            {
                ids[i] = result[i].id;
            }

            return ids;
        }

        public void DeleteByID(int id)
        {
            DBHelper.execNonQuery(DbManager, new StoredServiceConfigQueries.DeleteByIdQuery(this), FSharpList<object>.Cons(id, FSharpList<object>.Empty));
        }

        public int InsertRow(string svcName, string svcVersion, string svcQualified, string content, string desc, string savedBy)
        {
            // The selector receives both the formatted text and the DateTime and returns the value
            // to bind; that one value fills both timestamp slots of the insert.
            object dtNow = FSharpFunc<object, object>.InvokeFast<object>(selectByDbProv, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffK"), DateTime.Now);
            FSharpList<object> args = ListModule.OfArray(new object[] { svcName, svcVersion, svcQualified, content, desc, savedBy, dtNow, dtNow });
            FSharpOption<object> results = DBHelper.execScalar(DbManager, new StoredServiceConfigQueries.InsertRowQuery(this), args);
            if (results != null)
            {
                // The scalar the insert returns is converted to int, and None yields -1, so -1
                // signals that no value came back.
                return Convert.ToInt32(OptionModule.GetValue<object>(results));
            }
            return -1;
        }

        public int UpdateRow(int rowId, string content, string desc, string savedBy)
        {
            object dtNow = FSharpFunc<object, object>.InvokeFast<object>(selectByDbProv, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffK"), DateTime.Now);
            FSharpList<object> args = ListModule.OfArray(new object[] { content, desc, savedBy, dtNow, rowId });
            // Values are positional, with rowId last, and the result is whatever execNonQuery
            // reports.
            return DBHelper.execNonQuery(DbManager, new StoredServiceConfigQueries.UpdateRowQuery(this), args);
        }

        internal StoredServiceConfigDTO[] getRows(string sql, FSharpList<Tuple<string, object>> args)
        {
            // None, or a table with no rows, gives an empty array, never null.
            FSharpOption<DataTable> dt = DbManager.GetDataTable(sql, args);

            if (dt != null)
            {
                DataTable table = dt.Value;

                if (table != null && table.Rows != null && table.Rows.Count > 0)
                {
                    return SeqModule.ToArray(new StoredServiceConfigQueries.StoredServiceConfigDtoSequence(table));
                }
            }

            return new StoredServiceConfigDTO[0];
        }
    }
}
