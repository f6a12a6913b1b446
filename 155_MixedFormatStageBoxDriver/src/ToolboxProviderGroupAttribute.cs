/*
 * Maps each GPIO output parameter id to its factory type for the ParameterFactoryLookup base. The
 * Gpo switch sits next to owner and local ownership state entries, which fit the ownership
 * enforcer held by BookmarkInfoGroupAttribute, a type that uses the same id type.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.MixedFormatStageBox;

using PRIRORA.MixedFormatStageBox.Driver;


namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class ToolboxProviderGroupAttribute : ParameterFactoryLookup<GpioOutputParameterId>
    {
        /// <summary>
        /// Three entries; ids outside this table get no factory from this lookup.
        /// </summary>
        private static readonly Dictionary<GpioOutputParameterId, Type> Factories = new Dictionary<GpioOutputParameterId, Type>
        {
            {GpioOutputParameterId.Gpo, typeof(SwitchParameterFactory)},
            {GpioOutputParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
            {GpioOutputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
        };

        protected override Dictionary<GpioOutputParameterId, Type> ParameterFactories
        {
            get
            {
                return Factories;
            }
        }
    }
}
