/*
 * Extends ClientSerializer with a SoloBusToFeed property, a parameterless call, and a call
 * returning a nullable int.
 */
namespace AudioServer
{
    using System;
    using PRIRORA.NetworkTypes;

    interface PackageStream : ClientSerializer
    {
        void DetachTextFile();

        SoloBusToFeed UnregisterWindow { get; }

        Nullable<int> DisablePath();
    }
}
