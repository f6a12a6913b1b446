/*
 * Contract with a gain parameter, a sequence of dialog collections, and an operation taking a
 * switch parameter.
 */
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal interface AssistantAttribute
    {
        GainDeviceParameter ListAspectAndDisconnectNetwork { get; }
        IEnumerable<DialogCollection> ListAndDisconnectNetwork { get; }
        void CopyStreamAndDisconnectNetwork(SwitchDeviceParameter switchParameter);
    }
}
