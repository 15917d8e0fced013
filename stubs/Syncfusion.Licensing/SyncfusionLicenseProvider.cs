// Stand-in for Syncfusion.Licensing: RegisterLicense records the key it is given and validates nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static string RegisteredLicenseKey { get; private set; }

        public static void RegisterLicense(string licenseKey) => RegisteredLicenseKey = licenseKey;
    }
}
