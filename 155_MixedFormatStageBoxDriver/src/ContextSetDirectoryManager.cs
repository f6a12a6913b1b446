/*
 * Builds a slot's channels. Inputs are numbered from 1 to InputCount, and the two public settings
 * give each one of three channel kinds. Outputs are created in one call for OutputCount channels.
 * The settings are read inside BuildInputChannels, so they must be set before it runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Driver composition requires references to many resources defined by DOMain")]
	sealed internal class ContextSetDirectoryManager : 
        AudioDeviceIOBuilder<DanteDeviceIO, OptionsProviderDirectoryManager>
    {
        #region Public Settings

        public bool LineOnlyInputsHaveGain { get; set; }
        /// <summary>
        /// One-based input numbers to build as mic inputs. Null means none, and numbers above
        /// InputCount are never matched.
        /// </summary>
        public UInt16[] InputsWithMic { get; set; }

        #endregion
        
        #region DeviceIOBuilder<IDeviceIO> Members

        protected override IEnumerable<DanteDeviceIO> BuildInputChannels(Slot slot)
        {
            // The mic list wins over LineOnlyInputsHaveGain. With InputsWithMic {1, 2}, the flag
            // true and four inputs, channels 1 and 2 come from ProcessInfoDirectoryManager and 3
            // and 4 from PackageSettingsDirectoryManager. ToList runs the selection now, so later
            // changes to the settings don't alter the returned list.
            return Enumerable.Range(1, (int) InputCount).SelectMany<int, DanteDeviceIO>(channel =>
            {
                if (InputsWithMic != null && Array.Exists(InputsWithMic, micInput => micInput == channel))
                    return ProcessInfoDirectoryManager.SortToolboxAndReplaceDomain(slot, 1, (UInt16)channel);

                if (LineOnlyInputsHaveGain)
                    return PackageSettingsDirectoryManager.SortToolboxAndReplaceDomain(slot, 1, (UInt16)channel);

                return ConditionTypeDirectoryManager.SortToolboxAndReplaceDomain(slot, 1, (UInt16)channel);
            }).ToList();
        }

        protected override IEnumerable<OptionsProviderDirectoryManager> BuildOutputChannels(
            Slot slot)
        {
            return OptionsProviderDirectoryManager.SortToolboxAndReplaceDomain(slot, OutputCount);
        }

        #endregion
    }
}
