using System;

namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// Reports local controllers attaching to and detaching from the parameters of a controllable
    /// domain: only the first to attach and the last to detach, with the controllable's address.
    /// </summary>
    public interface IReportsLocalControllerAttachment
    {
        /// <summary>
        /// Raised when the first local controller attaches to the domain at the address given.
        /// </summary>
        event EventHandler<IdEventArgs<Address>> AttachingFirstLocalController;

        /// <summary>
        /// Raised when the last local controller detaches from the domain at the address given.
        /// </summary>
        event EventHandler<IdEventArgs<Address>> DetachingLastLocalController;
    }
}
