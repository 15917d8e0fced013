using SQLite;

namespace ObdaRix.Models
{
    /// <summary>
    /// When the home-page notice was last shown to an account (Id is the account id) and whether it was acknowledged.
    /// </summary>
    public class PopupItem
    {
        [PrimaryKey]
        public int Id { get; set; }
        public DateTime PopupDate { get; set; }
        public bool isAcknowledged { get; set; }
    }
}
