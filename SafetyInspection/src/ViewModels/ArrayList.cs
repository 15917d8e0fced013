/*
 * Declares an internal ArrayList that adds nothing to System.Collections.ArrayList.
 */
namespace SafetyInspection.ViewModels
{
    internal class ArrayList : System.Collections.ArrayList
    {
    }
}
