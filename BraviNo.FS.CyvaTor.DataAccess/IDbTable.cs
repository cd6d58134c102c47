/*
 * Minimal table contract: one call that creates the table.
 */
namespace BraviNo.FS.CyvaTor.DataAccess
{
  public interface IDbTable
  {
    void CreateTable();
  }
}
