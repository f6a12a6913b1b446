/*
 * Exposes a brightness fraction and an event raised when it changes.
 */
using System;

namespace PRIRORA.DeviceManagement.AssignerControls
{
    public interface ILedDimmer
    {
        event EventHandler BrightnessFractionChanged;
        double BrightnessFraction { get; }
    }
}
