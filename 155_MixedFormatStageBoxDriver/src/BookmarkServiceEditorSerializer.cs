/*
 * Gives the ParameterFactoryLookup base, through the ParameterFactories override, a three-entry
 * table from GPIO output parameter id to factory type that every instance shares.
 */
using PRIRORA.MixedFormatStageBox;
using System;
using System.Collections.Generic;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class BookmarkServiceEditorSerializer : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.MixedFormatStageBox.GpioOutputParameterId>
    {
        public BookmarkServiceEditorSerializer()
        {
        }

        /// <summary>
        /// Active is a plain switch, and Owner and ExternalControl use the owner-name and
        /// local-ownership-state factories. A duplicate key would throw when the type initializes.
        /// </summary>
        private static readonly Dictionary<GpioOutputParameterId, Type> factories = new Dictionary<GpioOutputParameterId, Type>
        {
            { GpioOutputParameterId.Active, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) },
            { GpioOutputParameterId.Owner, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) },
            { GpioOutputParameterId.ExternalControl, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) }
        };

        protected override Dictionary<GpioOutputParameterId, Type> ParameterFactories { get { return factories; } }
    }
}
