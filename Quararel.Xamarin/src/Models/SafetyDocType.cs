/*
 * Kinds of safety document entry; values start at 1, so a default zero matches no member.
 */
namespace Quararel.Xamarin.Models
{
    public enum SafetyDocType
    {
        Folder = 1,
        Pdf = 2,
    }
}
