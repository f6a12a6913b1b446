/*
 * Contract exposing a tempo-delay event and a method taking one double.
 */
using PRIRORA.AudioServer.ProcessingBlockLib;
using System;

namespace AudioServer
{
	interface ConnectionQueue
    {
        event EventHandler<TempoDelayEventArgs> versionToken;
        void SelectResource(double lockCache);
    }
}
