/*
 * Registers SwitchParameterFactory for the single listed Dante module parameter id, Switch;
 * modules with SRC use ToolbarTokenDatabaseEditor, which also lists SwitchRouted.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_16_12.Driver {
    class ResourceStreamDatabaseEditor : ParameterFactoryLookup<DanteModuleParameterId> {
        private static readonly Dictionary<DanteModuleParameterId, Type> outputID =
            new Dictionary<DanteModuleParameterId, Type>() {
                {
                    DanteModuleParameterId.Switch, typeof (SwitchParameterFactory)
                }
            };

        protected override Dictionary<DanteModuleParameterId, Type> ParameterFactories => outputID;
    }
}
