/*
 * Gives the ParameterFactoryLookup base a one-entry static table for GPI inputs, so ForcedState is
 * built by SwitchParameterFactory. No other GpiInputParameterId has an entry in this table.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class StubTableGroupAttribute : ParameterFactoryLookup<GpiInputParameterId>
    {
        static readonly Dictionary<GpiInputParameterId, Type> parameterFactories = new Dictionary<GpiInputParameterId, Type>
        {
            { GpiInputParameterId.ForcedState, typeof(SwitchParameterFactory) },
        };

        protected override Dictionary<GpiInputParameterId, Type> ParameterFactories
        {
            get { return StubTableGroupAttribute.parameterFactories; }
        }
    }
}
