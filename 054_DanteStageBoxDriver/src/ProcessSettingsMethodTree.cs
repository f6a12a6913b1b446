/*
 * Maps the single GPI input parameter id Trigger to SwitchParameterFactory. That one-entry table
 * is shared across instances and reaches the ParameterFactoryLookup base through the
 * ParameterFactories override.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class ProcessSettingsMethodTree : ParameterFactoryLookup<GpiInputParameterId>
    {
        static readonly Dictionary<GpiInputParameterId, Type> parameterFactories = new Dictionary<GpiInputParameterId, Type>
        {
            { GpiInputParameterId.Trigger, typeof(SwitchParameterFactory) }
        };

        protected override Dictionary<GpiInputParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }
}
