/*
 * Supplies the factory table for digital input pair parameters to the ParameterFactoryLookup base.
 * It has one entry, GO, built by SwitchParameterFactory.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    sealed internal class TemplateTypeDirectoryManager : ParameterFactoryLookup<DigitalInputPairParameterId>
    {
        #region Public Properties

        /// <summary>
        /// All instances share this static dictionary, which is built once.
        /// </summary>
        private static readonly Dictionary<DigitalInputPairParameterId, Type> parameterFactories = new Dictionary<DigitalInputPairParameterId, Type>
        {
            {DigitalInputPairParameterId.GO, typeof(SwitchParameterFactory)}
        };

        protected override Dictionary<DigitalInputPairParameterId, Type> ParameterFactories
        {
            get { return parameterFactories; }
        }

        #endregion
    }
}
