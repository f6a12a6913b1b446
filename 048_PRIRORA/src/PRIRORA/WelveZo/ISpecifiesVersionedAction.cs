/*
 * Exposes a Version and the VersionedAction applied in it, as VersionActionAttribute implements.
 */
using System;

namespace PRIRORA.WelveZo
{
    public interface ISpecifiesVersionedAction
    {
        Version Version { get; }
        VersionedAction Action { get; }
    }
}
