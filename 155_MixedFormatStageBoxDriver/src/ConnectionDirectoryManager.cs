/*
 * Supplies the factory table for GPIO outputs without ownership to the ParameterFactoryLookup
 * base. It holds a single entry, State, built by SwitchParameterFactory.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    sealed internal class GpioOutputWithoutOwnershipParameterFactoryLookup : ParameterFactoryLookup<GpioOutputWithoutOwnershipParameterId>
    {
        #region Public Properties

        /// <summary>
        /// Unlike the GPIO output table with ownership, there are no owner or ownership state
        /// entries here.
        /// </summary>
        private static readonly Dictionary<GpioOutputWithoutOwnershipParameterId, Type> parameterFactories = new Dictionary<GpioOutputWithoutOwnershipParameterId, Type>
        {
            {GpioOutputWithoutOwnershipParameterId.State, typeof(SwitchParameterFactory)}
        };

		protected override Dictionary<GpioOutputWithoutOwnershipParameterId, Type> ParameterFactories
		{
			get { return parameterFactories; }
		}

        #endregion
    }
}
