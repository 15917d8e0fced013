namespace Quararel.Maui.Models;

public enum SafetyDocType
{
    /// <summary>
    /// Starts at 1, so default(SafetyDocType) is 0 and matches no member.
    /// </summary>
    Folder = 1,
    Pdf
}
