namespace SafetyInspection.Models.ApiArchive
{
    /// <summary>Values of IVariables.Auth: 0 for a plain login, 1 for a login through single sign-on.</summary>
    public static class DBAuth
    {
        public const int None = 0;
        public const int SSO = 1;
    }
}
