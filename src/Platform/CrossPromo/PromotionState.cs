namespace Platform.CrossPromo
{
    /// <summary>
    /// A promotion state is used to keep track of what state the promotion is in.
    /// </summary>
    public enum PromotionState
    {
        /// <summary>
        /// The promotion is in no state (This is the default state of an InProgress promotion).
        /// </summary>
        None,

        /// <summary>
        /// The promotion is in the active state.  (A user has accepted the promotion)
        /// </summary>
        Active,

        /// <summary>
        /// The promotion is in the disabled state.  (A user has declined the promotion)
        /// </summary>
        Disabled
    }
}
