/*
 * Shared base of the per-table ISqlStatements interfaces: strings to create the table, test that
 * it exists, and name it.
 */
namespace BraviNo.FS.CyvaTor.DataAccess
{
  public interface ITableCheckSqlStatement
  {
    string CreateTable { get; }

    string TableExist { get; }

    string TableName { get; }
  }

}
