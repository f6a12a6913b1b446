/*
 * Abstract gain-conditioned channel where subclasses handle only the auto-pad switch. AudioGain
 * and GainRangeControllers always throw NotSupportedException. Passing such a channel to
 * ApplyGainConditioning therefore runs its ApplyAutoPadEnable and then throws when the controllers
 * are enumerated.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class AutoPadChannel : IGainConditionedChannel
    {
        #region Construction/destruction

        protected AutoPadChannel()
        {
        }
        #endregion

        #region Functionality
        #region Implementation of IGainConditionedChannel

        public abstract void ApplyAutoPadEnable(SwitchDeviceParameter autoPadEnable);

        GainDeviceParameter IGainConditionedChannel.AudioGain => throw new NotSupportedException();

        IEnumerable<MicGainRangeController> IGainConditionedChannel.GainRangeControllers => throw new NotSupportedException();

        #endregion
        #endregion
    }
}
