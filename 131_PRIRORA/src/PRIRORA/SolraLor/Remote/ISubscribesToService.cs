namespace PRIRORA.SolraLor.Remote
{
    using System;

    /// <summary>
    /// Defines an interface for objects which provide explicit notification
    /// of subscription status changes.
    /// </summary>
    public interface ISubscribesToService
    {
        #region Events

        /// <summary>
        /// Occurs when the callback has subscribed to the service.
        /// </summary>
        event EventHandler Subscribed;

        /// <summary>
        /// Occurs when the callback has unsubscribed from the service.
        /// </summary>
        event EventHandler Unsubscribed;

        #endregion
    }
}
