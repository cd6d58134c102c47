/*
 * Maps the single row of a SQLite License table to a LicenseDTO and back. Reads go through
 * QueryLicenses, which opens a fresh manager via CreateDbManager and turns each DataRow into a DTO
 * by column position. Writes go through LicenseDataAccess.UpdateLicense. The registered state is
 * stored not as a bool but as one of two CRC strings taken from LicenseCache, so reads and writes
 * depend on the same pair.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Common;
using Bootstrap;

namespace BraviNo.FS.CyvaTor.DataAccess
{
    /// <summary>
    /// An immutable snapshot of one License row; only IsRegistered is public, and the other fields
    /// are read inside this assembly.
    /// </summary>
    [Serializable]
    public class LicenseDTO
    {
        internal readonly DateTime startDt;

        internal readonly string licType;

        internal readonly string key;

        internal readonly bool isRegistered;

        //always be 1
        internal readonly int id;

        internal readonly DateTime endDt;

        public LicenseDTO(int id, DateTime startDt, DateTime endDt, bool isRegistered, string licType, string key)
        {
            this.id = id;
            this.startDt = startDt;
            this.endDt = endDt;
            this.isRegistered = isRegistered;
            this.licType = licType;
            this.key = key;
        }

        public bool IsRegistered
        {
            get { return isRegistered; }
        }
    }

    public static class LicenseDataOps
    {
        /// <summary>
        /// First use runs LicenseCache's static constructor, and every call returns that same
        /// static readonly LicenseDataAccess instance.
        /// </summary>
        public static ILicenseData LicenseDataSource
        {
            get
            {
                return LicenseCache.LicenseData;
            }
        }

        //Get the database manager for the essential config db
        internal static IDBManager CreateDbManager()
        {
            // Builds a pooled SQLite connection string for the host database path; each call
            // creates a new manager rather than sharing one.
            string connStr = string.Format("Data Source = {0};Pooling=true", DBHelper.hostDbPath);
            return DBManagerOps.getDbMgr.Invoke(new Tuple<string, string>("System.Data.SQLite", connStr));
        }

        internal static string RegisteredLicenseType
        {
            get
            {
                return LicenseCache.RegisteredLicenseTypeCrc;
            }
        }

        internal static bool DefaultRegistrationFlag
        {
            get
            {
                return LicenseCache.DefaultRegistrationFlag;
            }
        }

        internal static bool CachedRegistrationFlag
        {
            get
            {
                return LicenseCache.CachedRegistrationFlag;
            }
        }

        internal static string UnregisteredLicenseType
        {
            get
            {
                return LicenseCache.UnregisteredLicenseTypeCrc;
            }
        }

        internal static bool InitialRegistrationFlag
        {
            get
            {
                return LicenseCache.InitialRegistrationFlag;
            }
        }

        internal static bool CachedInitialRegistrationFlag
        {
            get
            {
                return LicenseCache.CachedInitialRegistrationFlag;
            }
        }

        internal static LicenseDTO[] QueryLicenses(string sql2, FSharpList<Tuple<string, object>> args)
        {
            // A null FSharpOption is F#'s None, so both a missing result and a table with no rows
            // fall through to the empty array.
            FSharpOption<DataTable> dt = CreateDbManager().GetDataTable(sql2, args);

            if (dt != null)
            {
                DataTable table = dt.Value;

                if (table != null && table.Rows != null && table.Rows.Count > 0)
                {
                    // ToArray forces the lazy iterator, so any conversion or date-parse error from
                    // a row surfaces here.
                    return SeqModule.ToArray(getLicenseRow(table));
                }
            }

            return new LicenseDTO[0];
        }

        private static IEnumerable<LicenseDTO> getLicenseRow(DataTable dt)
        {
            foreach (DataRow row in dt.Rows)
            {
                // Columns are read by position, so this depends on SELECT * returning them in the
                // order these indexes assume.
                int id = Convert.ToInt32(row.ItemArray[0].ToString());
                DateTime startDt = Utils.toLicenseDateTime.Invoke(row.ItemArray[1].ToString());
                DateTime endDt = Utils.toLicenseDateTime.Invoke(row.ItemArray[2].ToString());
                // Any stored value other than the registered CRC reads as not registered,
                // including the unregistered CRC or an unexpected string.
                bool isRegistered = string.Equals(row.ItemArray[3].ToString(), RegisteredLicenseType);
                string licType = row.ItemArray[4].ToString();
                string key = row.ItemArray[5].ToString();

                yield return new LicenseDTO(id, startDt, endDt, isRegistered, licType, key);
            }
        }

        [Serializable]
        internal sealed class LicenseDataAccess : ILicenseData
        {
            public LicenseDataAccess()
            {
            }

            public LicenseDTO GetLicense()
            {
                LicenseDTO[] resultSet = QueryLicenses("SELECT * FROM License", FSharpList<Tuple<string, object>>.Empty);
                // Only the first row is used; on an empty table QueryLicenses returns an empty
                // array and this index throws IndexOutOfRangeException.
                return resultSet[0];
            }

            public void UpdateLicense(LicenseDTO lic)
            {
                // Writes the CRC string rather than the bool, matching the comparison in
                // getLicenseRow.
                string isRegisteredStr = lic.isRegistered ? RegisteredLicenseType : UnregisteredLicenseType;
                IDBManager db = CreateDbManager();
                // Dates are saved to the minute, so seconds in startDt or endDt are lost on a
                // round trip through GetLicense.
                FSharpList<Tuple<string, object>> args = ListModule.OfArray(new[]
                {
                    new Tuple<string, object>("@startDt", lic.startDt.ToString("yyyy-MM-dd HH:mm")),
                    new Tuple<string, object>("@endDt", lic.endDt.ToString("yyyy-MM-dd HH:mm")),
                    new Tuple<string, object>("@isReg", isRegisteredStr),
                    new Tuple<string, object>("@type", lic.licType),
                    new Tuple<string, object>("@secret", lic.key)
                });
                // Targets ID 1 regardless of lic.id, so the existing row is updated in place and
                // nothing is inserted.
                db.ExecuteNonQuery("UPDATE License SET Start = @startDt, End = @endDt, IsRegistered = @isReg, Type = @type, Secret = @secret WHERE ID = 1", args);
            }
        }
    }
}
