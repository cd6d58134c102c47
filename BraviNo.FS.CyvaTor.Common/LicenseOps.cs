using System;
using System.IO;
using System.Runtime.Serialization;

namespace BraviNo.FS.CyvaTor.Common
{
    /// <summary>
    /// The console's licence check. A licence file can only be verified with its maker's key, which
    /// the code does not hold, so every licence is refused: validateLicense reports the error and
    /// validateUsage throws InvalidLicenseException.
    /// </summary>
    public static class LicenseOps
    {
        /// <summary>The licence file beside the programs.</summary>
        public static string checkLicense(string exePath)
        {
            return Path.Combine(exePath, "License.lic");
        }

        public static LicenseValidation validateLicense(string file)
        {
            return new LicenseValidation(string.Format("The licence {0} cannot be verified: the licence key is not available.", file));
        }

        public static void validateUsage<T>(T license)
        {
            throw new InvalidLicenseException("No valid licence: this copy of CyvaTor cannot run.");
        }
    }

    public class LicenseValidation
    {
        public LicenseValidation(string error)
        {
            ValidationError = error;
        }

        public bool HasError { get { return ValidationError != null; } }
        public string ValidationError { get; private set; }
        /// <summary>The licence read (an IBraviNoLicense, which is declared above Common); none when refused.</summary>
        public dynamic NewLicense { get { return null; } }
    }

    [Serializable]
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException(string message) : base(message) { }
        protected InvalidLicenseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class LicenseExpiredException : Exception
    {
        public LicenseExpiredException(string message) : base(message) { }
        protected LicenseExpiredException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
