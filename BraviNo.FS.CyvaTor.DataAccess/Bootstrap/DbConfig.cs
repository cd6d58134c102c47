/*
 * Reads the database settings once, in the static constructor, and holds them as read-only values
 * that DBHelper exposes: provider name, host connection string, SQL Server minimum date, host.db
 * path and the shared lock object.
 */
using System;
using System.Configuration;
using System.Data.SqlTypes;
using System.IO;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.DataAccess;

namespace Bootstrap
{
    internal static class DbConfig
    {
        internal static readonly DateTime MinSqlDate;
        internal static readonly string ProviderName;
        internal static readonly string AppSettingsProvider;
        internal static readonly string TsqlConString;
        internal static readonly ConnectionStringSettings CyvaTorConnection;
        internal static readonly string HostDbPath;
        internal static readonly object LockKey;
        internal static int InitTrigger;

        static DbConfig()
        {
            MinSqlDate = SqlDateTime.MinValue.Value;
            AppSettingsProvider = ConfigurationManager.AppSettings["dbProvider"];
            // Reads AppSettingsProvider back through DBHelper, so it must be assigned after the
            // line above; otherwise it sees null and ProviderName falls back to empty.
            ProviderName = String.IsNullOrEmpty(DBHelper.ConfiguredDbProvider) ? "" : DBHelper.ConfiguredDbProvider;
            CyvaTorConnection = ConfigurationManager.ConnectionStrings["CyvaTorDB"];
            // Depends on CyvaTorConnection being set on the line above. A missing connection
            // string yields an empty string.
            TsqlConString = DBHelper.HostConnectionSetting != null ? DBHelper.HostConnectionSetting.ConnectionString : "";
            HostDbPath = Path.Combine(Utils.appDataPath, "host.db");
            LockKey = new object();
        }
    }
}
