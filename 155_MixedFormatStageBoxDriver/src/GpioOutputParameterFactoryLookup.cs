/*
 * Maps GPIO output parameter ids 0 to 2 to factory types: a switch, then the owner name and the
 * local ownership state. These ownership entries are what let GpioOutputDriver take part in
 * ownership.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class GpioOutputParameterFactoryLookup : ParameterFactoryLookup<GpioOutputParameterId>
    {
        /// <summary>
        /// Keys are numeric casts that must track GpioOutputParameterId. One static map is shared
        /// by every instance.
        /// </summary>
        private static readonly Dictionary<GpioOutputParameterId, Type> factories = new Dictionary<GpioOutputParameterId, Type>() {
            {
                (GpioOutputParameterId)0,
                typeof(SwitchParameterFactory)
            },
            {
                (GpioOutputParameterId)1,
                typeof(OwnerNameDeviceParameter.Factory)
            },
            {
                (GpioOutputParameterId)2,
                typeof(LocalOwnershipStateDeviceParameter.Factory)
            }
        };

        protected override Dictionary<GpioOutputParameterId, Type> ParameterFactories
        {
            get
            {
                return GpioOutputParameterFactoryLookup.factories;
            }
        }
    }
}
