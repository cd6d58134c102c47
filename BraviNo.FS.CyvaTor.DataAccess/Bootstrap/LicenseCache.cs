/*
 * Builds, once in a static constructor, the license constants that LicenseDataOps reads. These are
 * two registration flags and the CRC strings of their bool text, which the License table's
 * IsRegistered column stores, plus the single LicenseDataAccess instance.
 */
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.DataAccess;

namespace Bootstrap
{
    internal static class LicenseCache
    {
        internal static readonly ILicenseData LicenseData;

        internal static readonly string RegisteredLicenseTypeCrc;

        internal static readonly bool DefaultRegistrationFlag;

        internal static readonly bool CachedRegistrationFlag;

        internal static readonly string UnregisteredLicenseTypeCrc;

        internal static readonly bool InitialRegistrationFlag;

        internal static readonly bool CachedInitialRegistrationFlag;

        static LicenseCache()
        {
            // This must run before the next line, because LicenseDataOps.DefaultRegistrationFlag
            // reads this field back; assigning it later would cache false and hash "False".
            DefaultRegistrationFlag = true;
            CachedRegistrationFlag = LicenseDataOps.DefaultRegistrationFlag;
            RegisteredLicenseTypeCrc = Utils.computeCrc(CachedRegistrationFlag.ToString());
            InitialRegistrationFlag = false;
            CachedInitialRegistrationFlag = LicenseDataOps.InitialRegistrationFlag;
            UnregisteredLicenseTypeCrc = Utils.computeCrc(CachedInitialRegistrationFlag.ToString());
            LicenseData = new LicenseDataOps.LicenseDataAccess();
        }
    }
}
