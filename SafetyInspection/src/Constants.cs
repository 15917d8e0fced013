using SQLite;

namespace SafetyInspection

{
    /// <summary>
    /// Constant values to use in the APP
    /// </summary>
    public class Constants
    {
        public const string SystemKeyPassword = "SYSTEM_KEY_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// The common endpoints accept sign-in from any Azure AD tenant rather than one fixed
        /// tenant. A host off a device points the token address at its sign-in stand-in.
        /// </summary>
        public static string OAuthTokenURL = "https://login.microsoftonline.com/common/oauth2/token";
        public const string OAuthLoginURL = "https://login.microsoftonline.com/common/oauth2/authorize";
        public const string OAuthClientId = "OAUTH_CLIENT_ID_PLACEHOLDER";
        public const string SentryDsn = "SENTRY_DSN_PLACEHOLDER";
        /// <summary>
        /// Create makes the database file when it is absent, and SharedCache lets connections in
        /// this process share one cache.
        /// </summary>
        public const SQLiteOpenFlags Flags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache;
        public const string Yes = "Y";
        public const string No = "N";
        public const int FreeAccountIdLowerLimit = 100000;

        public const string languageKeyName = "UserPreferedLanguage";

        public const string IncompleteRegistration = "Incomplete Registration";

        public const string SeverityRating = "Severity Rating";
        public const string ContributingFactor = "Contributing Factor";
        
        public const string DeviceAndroid = "android";

    }

}
