/*
 * Maps each compensated device-level parameter id to the factory type that creates it. The ids
 * cover master mute, the tone switch, two summary overload flags, ownership info and fan speed.
 * The static table is shared by all instances and reaches the base lookup through
 * ParameterFactories. The class is not sealed, so subclasses inherit the same table.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteStageBox.Driver
{
    class PartitionCollectionEditorSerializer : ParameterFactoryLookup<CompensatedDeviceParameterId>
    {
        /// <summary>
        /// Both summary overload flags use LogicalOrParameterFactory, while MasterMuteStandard uses
        /// IntParameterFactory rather than a switch factory.
        /// </summary>
        static readonly Dictionary<CompensatedDeviceParameterId, Type> factories = new Dictionary<CompensatedDeviceParameterId, Type>
		{
			{ CompensatedDeviceParameterId.MasterMuteStandard, typeof(IntParameterFactory) },
			{ CompensatedDeviceParameterId.OneKHzToneSwitch, typeof(SwitchParameterFactory) },
			{ CompensatedDeviceParameterId.PreAmpsOverloadSummaryFlag, typeof(LogicalOrParameterFactory) },
			{ CompensatedDeviceParameterId.UnitOverloadSummaryFlag, typeof(LogicalOrParameterFactory) },
			{ CompensatedDeviceParameterId.OwnerNameInfo, typeof(OwnerNameDeviceParameter.Factory) },
			{ CompensatedDeviceParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
			{ CompensatedDeviceParameterId.PreampFanSpeed, typeof(SwitchParameterFactory) }
		};

		protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories
		{
			get { return factories; }
		}
	}
}
