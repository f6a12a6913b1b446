/*
 * Contract taking a double value and raising an event with TempoDelayEventArgs.
 */
using PRIRORA.AudioServer.ProcessingBlockLib;
using System;

namespace AudioServer;

internal interface FormResolver
{
    void GenerateResource(double value);
    event EventHandler<TempoDelayEventArgs> rootCaption;
}
