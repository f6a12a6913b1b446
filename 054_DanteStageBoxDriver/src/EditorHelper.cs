/*
 * Declares an internal contract with a gain parameter property, a sequence of gain adjustment
 * handlers, and a method that takes a switch parameter.
 */
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.DanteStageBox.Driver
{
    internal interface EditorHelper
    {
        GainDeviceParameter EnableTemplateAndClonePane { get; }
        IEnumerable<GainAdjustmentHandler> InsertFormAndClonePane { get; }
        void GenerateViewAndClonePane(SwitchDeviceParameter parameter);
    }
}
