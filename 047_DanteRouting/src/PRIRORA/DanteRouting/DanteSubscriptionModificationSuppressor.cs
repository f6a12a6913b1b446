namespace PRIRORA.DanteRouting
{
    public static class DanteSubscriptionModificationSuppressor
    {
        /// <summary>
        /// Only one suppressor is held; registering another replaces the previous one.
        /// </summary>
        private static ISuppressesDanteSubscriptionModification registeredSuppressor;

        /// <summary>
        /// Registers the specified suppressor so that all future subscription modification can be suppressed.
        /// Pass (null) to clear an existing suppressor after its owner is no longer available.
        /// </summary>
        public static void RegisterDanteSubscriptionModificationSuppressor(
            ISuppressesDanteSubscriptionModification suppressor)
        {
            registeredSuppressor = suppressor;
        }

        /// <summary>
        /// Returns true if Dante subscription modification should be suppressed, else returns false.
        /// </summary>
        public static bool IsDanteSubscriptionModificationSuppressed()
        {
            // With no suppressor registered, modifications always go ahead.
            return registeredSuppressor?.IsDanteSubscriptionModificationSuppressed() ?? false;
        }
    }
}
