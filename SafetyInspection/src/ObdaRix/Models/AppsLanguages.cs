/*
 * Lists two language codes, each tagged with a readable Description.
 */
using System.ComponentModel;

namespace ObdaRix.Models
{
    public enum AppsLanguages
    {
        [Description("English")]
        en,
        [Description("Spanish")]
        es
    }
}
