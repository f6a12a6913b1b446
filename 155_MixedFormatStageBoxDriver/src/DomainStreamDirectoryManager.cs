/*
 * Supplies the factory table for GPIO input parameters to the ParameterFactoryLookup base. It
 * holds one entry, Output, built by SwitchParameterFactory.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    sealed internal class DomainStreamDirectoryManager 
        : ParameterFactoryLookup<GpioInputParameterId>
    {
        #region Public Properties

        /// <summary>
        /// All instances share this static dictionary, which is built once at type initialization.
        /// </summary>
        private static readonly Dictionary<GpioInputParameterId, Type> parameterFactories = new Dictionary<GpioInputParameterId, Type>
        {
            {GpioInputParameterId.Output, typeof(SwitchParameterFactory)}
        };

        protected override Dictionary<GpioInputParameterId, Type> ParameterFactories
        {
            get { return parameterFactories; }
        }

        #endregion
    }
}
