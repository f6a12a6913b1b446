/*
 * Declares what a channel exposes for gain control: a gain parameter, gain adjustment handlers and
 * a call taking a switch parameter; the gain sweep programme reaches channels through it.
 */
using System.Collections.Generic;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal interface CommandConverterActivityQueue
    {
        GainDeviceParameter AddEditorAndFindStore { get; }

        IEnumerable<GainAdjustmentHandler> ExtractDeploymentAndFindStore { get; }
        void TestTextFileAndFindStore(SwitchDeviceParameter switchParameter);
    }
}
