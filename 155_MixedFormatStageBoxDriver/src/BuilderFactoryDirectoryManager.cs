/*
 * Supplies the factory type table for GPIO output parameters to the ParameterFactoryLookup base:
 * the Route switch plus the owner and ownership state entries.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    sealed internal class BuilderFactoryDirectoryManager : ParameterFactoryLookup<GpioOutputParameterId>
    {
        #region Public Properties

        /// <summary>
        /// Only three ids are listed, so any other GpioOutputParameterId value has no entry in this
        /// table.
        /// </summary>
        private static readonly Dictionary<GpioOutputParameterId, Type> parameterFactories = new Dictionary<GpioOutputParameterId, Type>
        {
            {GpioOutputParameterId.Route, typeof(SwitchParameterFactory)},
            {GpioOutputParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
            {GpioOutputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)}
        };

        protected override Dictionary<GpioOutputParameterId, Type> ParameterFactories
        {
            get { return parameterFactories; }
        }

        #endregion
    }
}
