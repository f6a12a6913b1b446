/*
 * Gives a base for channel gain settings that leaves the auto-pad edit to subclasses and makes
 * both explicitly implemented interface members throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    abstract class ChannelGainSettingsBase : TemplateSettings
    {
        public abstract void EditTeltanexAndClearCommand(SwitchDeviceParameter autoPadEnable);

        GainDeviceParameter TemplateSettings.CopyGroupAndClearCommand => throw new NotSupportedException();

        IEnumerable<NetworkConverter> TemplateSettings.DisconnectSymbolAndClearCommand => throw new NotSupportedException();
    }
}
