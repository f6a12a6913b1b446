/*
 * Registers SwitchParameterFactory for both listed parameter ids of a Dante module with SRC,
 * Switch and SwitchRouted, for the ParameterFactoryLookup base.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.SB_16_12.Driver {
    class ToolbarTokenDatabaseEditor : ParameterFactoryLookup<DanteModuleWithSrcParameterId> {
        /// <summary>
        /// SwitchRouted is the one entry this table has beyond the plain Dante module table in
        /// ResourceStreamDatabaseEditor.
        /// </summary>
        private static readonly Dictionary
            <DanteModuleWithSrcParameterId, Type>
            outputID =
                new Dictionary
                    <DanteModuleWithSrcParameterId, Type>() {
                        {DanteModuleWithSrcParameterId.Switch, typeof (SwitchParameterFactory)},
                        {DanteModuleWithSrcParameterId.SwitchRouted, typeof (SwitchParameterFactory)}
                    };

        protected override Dictionary<DanteModuleWithSrcParameterId, Type> ParameterFactories => outputID;
    }
}
