/*
 * Reads a LicenseDTO and writes one back, using two calls.
 */
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Entities;


namespace BraviNo.FS.CyvaTor.DataAccess
{
  public interface ILicenseData
  {
    LicenseDTO GetLicense();
    void UpdateLicense(LicenseDTO p0);
  }
}
