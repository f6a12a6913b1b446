/*
 * Exposes a PortLock status and an event whose handlers receive BookmarkStreamServerLayout
 * arguments.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.NetworkTypes.IODevice;
    using System;

    public interface ReferenceResolverServerLayout
    {
        PortLock LockStatus { get; }

        event EventHandler<BookmarkStreamServerLayout> LockStatusChanged;
    }
}
