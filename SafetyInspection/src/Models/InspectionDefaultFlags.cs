/*
 * Holds a flag-set key constant and one account-creation feature switch.
 */
namespace SafetyInspection.Models
{
    public class InspectionDefaultFlags
    {
        public const string SRFlags = "SRMobileSplashScreen";
        public bool UseNewInspectionsAccountCreationFlow { get; set; }
    }
}
