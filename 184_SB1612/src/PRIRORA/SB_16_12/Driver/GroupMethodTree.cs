/*
 * Maps the parameter ids of a gain-compensated device to factory types from one static map that
 * every instance returns from ParameterFactories. Its six entries are a subset of the whole-device
 * map, with no power-state, domain ownership action or reset macro entries.
 */
namespace PRIRORA.SB_16_12.Driver
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Control;

    using TempestDante.IODevice.Construction;
    using TempestDante.IODevice.Control;
    using TempestDante.IODevice.Ownership.Control;

    /// <summary>
    /// Maps the device parameters of a gain-compensated device to their factories:
    /// 'device parameters' meaning properties of the device as a whole, as opposed
    /// to properties peculiar to any single audio channel.
    /// </summary>
    internal class GroupMethodTree : ParameterFactoryLookup<CompensatedDeviceParameterId>
    {
        /// <summary>
        /// Both status ids are built by the logical-or factory, and the ownership entries use their
        /// parameter classes' nested Factory types. Listing an id twice would throw when the type
        /// is initialized.
        /// </summary>
        private static readonly Dictionary<CompensatedDeviceParameterId, Type> ParameterFactoryMap 
            = new Dictionary<CompensatedDeviceParameterId, Type>
                                                     {
                                                         { CompensatedDeviceParameterId.SampleRateDispatch, typeof(IntParameterFactory)}, 
                                                         { CompensatedDeviceParameterId.RedundancyStatus, typeof(LogicalOrParameterFactory)}, 
                                                         { CompensatedDeviceParameterId.WordClockCableStatus, typeof(LogicalOrParameterFactory)}, 
                                                         { CompensatedDeviceParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory)}, 
                                                         { CompensatedDeviceParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)}, 
                                                         { CompensatedDeviceParameterId.FrontPanelLock, typeof(SwitchParameterFactory)}
            };

        protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories
        {
            // Returns the shared dictionary itself, so a change through it would reach every
            // instance.
            get { return ParameterFactoryMap; }
        }
    }
}
