/*
 * Exposes a Client, plus an event and a flag that report its availability.
 */
using System;

namespace PRIRORA.DanteDotNet.ConMon
{
    public interface IProvidesConMonClient
    {
        Client Client { get; }
        event EventHandler ClientAvailable;
        bool ClientIsAvailable { get; }
    }
}
