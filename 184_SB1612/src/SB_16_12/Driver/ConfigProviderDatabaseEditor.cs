/*
 * Maps six digital output parameter ids to the factory types the driver builds them with, by
 * overriding the base lookup's ParameterFactories with one static dictionary. The dictionary is
 * built once, when the class is first used, and every read of the property returns that same
 * object. Identifier and Name both map to StringParameterFactory, so they are built the same way.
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
	internal sealed class ConfigProviderDatabaseEditor : ParameterFactoryLookup<DigitalOutputParameterId>
	{
		/// <summary>
		/// Values are Types, not factory instances. The collection initializer calls Add, so a
		/// repeated key here would throw ArgumentException during type initialization. Unlike the
		/// digital input table, this table has no OwnerName or LocalOwnershipState entries.
		/// </summary>
		static readonly Dictionary<DigitalOutputParameterId, Type> outputID = new Dictionary<DigitalOutputParameterId, Type>
                                                                              {
                                                                              	{ DigitalOutputParameterId.Identifier, typeof( StringParameterFactory ) },
                                                                              	{ DigitalOutputParameterId.Name, typeof( StringParameterFactory ) },
                                                                              	{ DigitalOutputParameterId.ResetLabelMacro, typeof( ResetLabelMacroDeviceParameter.Factory ) },
                                                                              	{ DigitalOutputParameterId.MeterSlot, typeof( MeterSlotParameterFactory ) },
                                                                              	{ DigitalOutputParameterId.SignalOverloadFlag, typeof( SignalOverloadFlagParameterFactory ) },
                                                                              	{ DigitalOutputParameterId.Switch, typeof( SwitchParameterFactory ) },
                                                                              };

		/// <summary>
		/// Returns the shared static instance rather than a copy, so any change made through it is
		/// seen by every instance of this lookup.
		/// </summary>
		protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories { get { return ConfigProviderDatabaseEditor.outputID; } }
	}
}
