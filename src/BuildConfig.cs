/*
 * Holds the plugin's package ID, name and version as compile-time constants.
 */
namespace CasualSiege
{
    public class BuildConfig
    {
        public const string PackageID = "CasualSiege";
        public const string Name = "CasualSiege";
        public const string Version = "0.0.1";
    }
}
