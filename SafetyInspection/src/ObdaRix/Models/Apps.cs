/*
 * Enumerates app variants with explicit integer values from zero to five.
 */
namespace ObdaRix.Models
{
    public enum Apps
    {
        Single = 0,

        EHS = 1,

        Unified = 2,

        Inspection = 3,

        PreQuest = 4,

        ObdaRix = 5
    }
}
