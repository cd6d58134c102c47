/*
 * Set of startup checks for license, configuration, database and registration state.
 */
namespace BraviNo.FS.CyvaTor.DynamicHosting
{
  public interface IInitializationCheck
  {
    void CheckLicense();
    void CheckConfiguration();
    void CheckDatabase(string procName);
    bool IsRegistered();
  }
}
