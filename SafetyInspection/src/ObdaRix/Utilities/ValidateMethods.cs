using System.Text.RegularExpressions;

namespace ObdaRix.Utilities
{
    public static class ValidateMethods
    {
        public static bool IsValidEmail(string email)
            => !string.IsNullOrWhiteSpace(email) && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }
}
