/*
 * Declares two string-returning queries that any implementation must supply.
 */
namespace SafetyInspection
{
    public interface SSODependency
    {
        string GetThePlatformMessage();
        string GetTheController();
    }
}
