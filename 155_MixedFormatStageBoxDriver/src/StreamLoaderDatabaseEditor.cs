/*
 * Maps GPIO output parameter ids to factory types for the inherited lookup, including two
 * ownership parameters.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System.Collections.Generic;
using System;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class StreamLoaderDatabaseEditor : ParameterFactoryLookup<GpioOutputParameterId>
    {
        protected override Dictionary<GpioOutputParameterId, Type> ParameterFactories
        {
            get { return factories; }
        }

        /// <summary>
        /// State is a switch, like the GPIO input state. Owner and LocalOwnershipState use the same
        /// ownership factories as the input tables, and there is no Latch entry.
        /// </summary>
        private static readonly Dictionary<GpioOutputParameterId, Type> factories = new Dictionary<GpioOutputParameterId, Type>
        {
            { GpioOutputParameterId.State, typeof(SwitchParameterFactory) },
            { GpioOutputParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory) },
            { GpioOutputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) }
        };
    }
}
