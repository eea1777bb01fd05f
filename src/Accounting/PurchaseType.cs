namespace Accounting
{
    /// <summary>
    /// Types of products the server supports.
    /// Unknown should never be used at the source and rather should only represent results that have not been processed by the server.
    /// (i.e. PLATFORM_BILLING etc)
    /// </summary>
    public enum PurchaseType
    {
        /// <summary>
        /// Unknown is kept for results the server has not processed yet; never set it as a source
        /// value.
        /// </summary>
        Consumable,
        Resource,
        Durable,
        Subscription,
        Unknown
    }

}
