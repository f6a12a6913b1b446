namespace PRIRORA.UtilsLib
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Global okay/not okay state.
    /// </summary>
    public static class GlobalStatus
    {
        /// <summary>
        /// Triggered whenever the state changes to not okay.
        /// </summary>
        public static event EventHandler<EventArgs> BecameNotOk;

        /// <summary>
        /// Whether the state is okay or not.
        /// </summary>
        private static bool isOk = true;

        /// <summary>
        /// Gets or sets a value indicating whether the state is okay.
        /// </summary>
        public static bool IsOk
        {
            get
            {
                return isOk;
            }

            set
            {
                // Only a change raises anything; setting the same value twice does nothing.
                if (value != isOk)
                {
                    isOk = value;
                    if (!isOk)
                    {
                        // The handler is copied so unsubscribing on another thread cannot null it
                        // between the check and the call. The sender is null because the class is
                        // static.
                        EventHandler<EventArgs> handler = BecameNotOk;
                        if (handler != null)
                        {
                            handler(null, new EventArgs());
                        }
                    }
                }
            }
        }
    }
}
