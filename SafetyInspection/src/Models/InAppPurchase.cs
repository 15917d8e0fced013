namespace SafetyInspection.Models
{
    /// <summary>
    /// All dates are kept as raw strings, and parsing them is left to the caller.
    /// </summary>
    public class InAppPurchase
    {
        public string transactionIdentifier { get; set; }           // For Restore Transaction Purchases
        public string originalTransactionIdentifier { get; set; }   // For Restore Subscription Purchases
        public string purchaseDate { get; set; }                    // For Restore Transaction Purchases
        public string originalPurchaseDate { get; set; }            // For Restore Subscription Purchases
        public string subscriptionExpirationDate { get; set; }      // For Restore Subscription Purchases
    }
}
