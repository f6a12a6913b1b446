/*
 * Exposes a client, whether it is available, and an availability event.
 */
using System;

namespace PRIRORA.DanteDotNet.ConMon
{
    public interface IProvidesPrimaryClient
    {
        Client Client { get; }

        event EventHandler ClientAvailable;

        bool ClientIsAvailable { get; }
    }
}
