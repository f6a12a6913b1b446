/*
 * Stage-box builder that gives the base audio IO builder the input and output channel objects for
 * a slot, sized by the base class's InputCount and OutputCount.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System.Collections.Generic;

    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;

    internal sealed class StageBoxAudioDeviceIOBuilder
        : AudioDeviceIOBuilder<ConfigInfoDriveConverter, SymbolTokenDriveConverter>
    {
        public StageBoxAudioDeviceIOBuilder() { }

        #region Overrides of AudioDeviceIOBuilder

        protected override IEnumerable<ConfigInfoDriveConverter> BuildInputChannels(Slot slot)
        {
            // Unlike the output call, this passes an extra literal 1 before InputCount.
            return ConfigInfoDriveConverter.CheckBookmarkAndAddCommand(slot, 1, InputCount);
        }

        protected override IEnumerable<SymbolTokenDriveConverter> BuildOutputChannels(Slot slot)
        {
            return SymbolTokenDriveConverter.CheckBookmarkAndAddCommand(slot, OutputCount);
        }

        #endregion
    }
}
