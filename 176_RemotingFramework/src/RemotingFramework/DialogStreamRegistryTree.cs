using System;

namespace PRIRORA.RemotingFramework
{
    /// <summary>
    ///   <para>Represents the logic necessary for subscribing to a generic service and receiving notifications.</para>
    /// </summary>
    /// <seealso cref="T:RemotingFramework.ViewSettingsRegistryTree`1" />
    public interface DialogStreamRegistryTree
    {
        /// <summary>
        ///   <para>Determines whether the client is subscribed to the service.</para>
        /// </summary>
        /// <value>
        ///   <para>True if client is subscribed. False otherwise.</para>
        /// </value>
        bool IsSubscribed { get; }

        /// <summary>
        ///   <para>Signals when the callback notification is invoked.</para>
        /// </summary>
        event EventHandler userDataInitialized;
    }
}
