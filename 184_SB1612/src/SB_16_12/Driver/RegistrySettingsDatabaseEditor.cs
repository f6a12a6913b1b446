/*
 * Maps eight digital input parameter ids to the factory types used to build them, by overriding
 * the base lookup's ParameterFactories with one static dictionary. The first six entries match the
 * digital output table, and OwnerName and LocalOwnershipState are added, so inputs carry ownership
 * parameters. The dictionary is created once, when the class is first used, and shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Configuration;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.NameService;
using PRIRORA.TempestDante.IODevice.NameService.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Presentation.Control;

namespace SB_16_12.Driver
{
	/// <summary>
	///     Defines a mapping from SB_16_12 device parameters to implementing driver parameter factory
	///     types, such that the driver may construct the correct type when initializing the
	///     parameter within the device.
	/// </summary>
	internal sealed class RegistrySettingsDatabaseEditor : ParameterFactoryLookup<DigitalInputParameterId>
	{
		/// <summary>
		/// Keys are unique enum values. The initializer uses Add, so a repeated key would throw
		/// ArgumentException while the type initializes and leave the class unusable. OwnerName and
		/// LocalOwnershipState use nested Factory types of their device parameter classes, just as
		/// ResetLabelMacro does.
		/// </summary>
		static readonly Dictionary<DigitalInputParameterId, Type> outputID = new Dictionary<DigitalInputParameterId, Type>
                                                                             {
                                                                             	{ DigitalInputParameterId.Identifier, typeof( StringParameterFactory ) },
                                                                             	{ DigitalInputParameterId.Name, typeof( StringParameterFactory ) },
                                                                             	{ DigitalInputParameterId.ResetLabelMacro, typeof( ResetLabelMacroDeviceParameter.Factory ) },
                                                                             	{ DigitalInputParameterId.MeterSlot, typeof( MeterSlotParameterFactory ) },
                                                                             	{ DigitalInputParameterId.SignalOverloadFlag, typeof( SignalOverloadFlagParameterFactory ) },
                                                                             	{ DigitalInputParameterId.Switch, typeof( SwitchParameterFactory ) },
                                                                             	{ DigitalInputParameterId.OwnerName, typeof( OwnerNameDeviceParameter.Factory ) },
                                                                             	{ DigitalInputParameterId.LocalOwnershipState, typeof( LocalOwnershipStateDeviceParameter.Factory ) },
                                                                             };

		/// <summary>
		/// Each read returns the same static dictionary object, not a copy. A change made through
		/// it would therefore show in every RegistrySettingsDatabaseEditor instance.
		/// </summary>
		protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories { get { return RegistrySettingsDatabaseEditor.outputID; } }
	}
}
