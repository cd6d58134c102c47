/*
 * Declares license signature checking and validation, each returning a success flag with a
 * message, and the license shape they read.
 */
using System;
using BraviNo.FS.CyvaTor.Config;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
  public interface ISignedLicense
  {
    Tuple<bool, string> VerifySignature(string publicKey);
    Tuple<bool, string> Validate(IBraviNoLicense license);
  }
}

namespace BraviNo.FS.CyvaTor.Config
{
  public interface IBraviNoLicense
  {
    BraviNo.FS.CyvaTor.DynamicHosting.LicenseMode Mode { get; }
  }
}
