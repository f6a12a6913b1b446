/*
 * Maps each compensated-device parameter id to the factory type that the ParameterFactoryLookup
 * base reads through ParameterFactories. Only the six ids listed have an entry: performance level,
 * the two power-required flags, owner, own state and compensation capture.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_16_12.Driver {
    class ContextTokenDatabaseEditor : ParameterFactoryLookup<CompensatedDeviceParameterId> {
        /// <summary>
        /// The values are factory types, not factory instances. Both power-required ids share
        /// LogicalOrParameterFactory.
        /// </summary>
        private static readonly Dictionary
            <CompensatedDeviceParameterId, Type>
            outputID =
                new Dictionary
                    <CompensatedDeviceParameterId, Type>() {
                        {CompensatedDeviceParameterId.PerformanceLevel, typeof (IntParameterFactory)}, {
                            CompensatedDeviceParameterId.PerformancePowerRequired,
                            typeof (LogicalOrParameterFactory)
                        }, {
                            CompensatedDeviceParameterId.ChassisPowerRequired, typeof (LogicalOrParameterFactory)
                        }, {CompensatedDeviceParameterId.Owner, typeof (OwnerNameDeviceParameter.Factory)}, {
                            CompensatedDeviceParameterId.OwnState, typeof (LocalOwnershipStateDeviceParameter.Factory)
                        }, {CompensatedDeviceParameterId.CaptureCompensation, typeof (SwitchParameterFactory)}
                    };

        /// <summary>
        /// Returns the same static dictionary on every call rather than a copy, so any change made
        /// through it reaches every instance.
        /// </summary>
        protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories => outputID;
    }
}
