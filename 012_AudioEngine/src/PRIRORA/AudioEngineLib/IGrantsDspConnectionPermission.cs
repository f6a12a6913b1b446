/*
 * Reports whether a DSP connection is permitted and raises an event on change.
 */
using System;

namespace PRIRORA.AudioEngineLib
{
    public interface IGrantsDspConnectionPermission
    {
        bool DspConnectionPermitted { get; }

        event Action DspConnectionPermittedChanged;
    }
}
