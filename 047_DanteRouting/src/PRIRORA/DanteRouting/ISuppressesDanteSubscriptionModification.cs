namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Provides a way to suppress modification of Dante subscriptions.
    /// </summary>
    public interface ISuppressesDanteSubscriptionModification
    {
        /// <summary>
        /// Determines if Dante subscription modification is to be suppressed based on user and/or context-specific criteria.
        /// </summary>
        bool IsDanteSubscriptionModificationSuppressed();
    }
}
