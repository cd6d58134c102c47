/*
 * Declares the contracts for generating and validating a secret tied to two dates and for checking
 * and downloading updates, plus serializable license and operation-mode enums; no implementations
 * are shown.
 */
using System;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
    public interface ITrialKey
    {
        string GenerateSecret(DateTime p0, DateTime p1);
        /// <summary>
        /// Returns void, so callers get no result value from validation.
        /// </summary>
        void ValidateSecret(DateTime p0, DateTime p1, string p2);
    }

    public class ReleaseManifest
    {
    }

    public interface IUpdateCheck
    {
        bool IsNewVersionAvailable();
        void DownloadUpdate(ReleaseManifest p0, string p1);
    }

    [Serializable]
    public enum LicenseMode
    {
        Trial = 0,
        Personal = 1,
        Enterprise = 2,
        Developer = 4,
        TimeRestricted = 5,
        WindowsService = 6,
        LegacyWindowsService = 7,
        InstallWindowsService = 8,
        /// <summary>
        /// Tester is declared last but takes value 3, filling the gap between Enterprise and
        /// Developer.
        /// </summary>
        Tester = 3
    }

    [Serializable]
    public enum ProductOperationMode
    {
        Lite = 0,
        FeaturesAndSupport = 1,
        FeaturesOnly = 2,
        Unknown = 3
    }
}
