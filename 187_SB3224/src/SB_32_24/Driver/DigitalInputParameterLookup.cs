/*
 * Maps each per-input parameter id to its factory type, in the same pattern as the device lookup:
 * an exported, NonShared lookup whose override returns one static table.
 */
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.IODevice.Control;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;

namespace SB_32_24.Driver
{
	[Export(typeof(DeviceParameterFactoryLookup))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	// ReSharper disable once UnusedMember.Global
	internal sealed class DigitalInputParameterLookup : ParameterFactoryLookup<DigitalInputParameterId>
    {
		public DigitalInputParameterLookup() : base()
		{
		}

		/// <summary>
		/// Both label ids use StringParameterFactory. The last two entries reuse the ownership
		/// factories that the device lookup registers for its global ownership ids, so each input
		/// has its own owner name and ownership state. A duplicate key here throws on first use of
		/// the type.
		/// </summary>
		private static readonly Dictionary<DigitalInputParameterId, Type> parameterFactories =
			new Dictionary<DigitalInputParameterId, Type>
			{
				{DigitalInputParameterId.InputTextLabelName, typeof(StringParameterFactory)},
				{DigitalInputParameterId.LabelName, typeof(StringParameterFactory)},
				{DigitalInputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory)},
				{DigitalInputParameterId.LevelMasterLabel, typeof(MeterSlotParameterFactory)},
				{DigitalInputParameterId.SignalOverloadFlag, typeof(SignalOverloadFlagParameterFactory)},
				{DigitalInputParameterId.OverselectedTakeFlag, typeof(SwitchParameterFactory)},
				{DigitalInputParameterId.Ownership, typeof(OwnerNameDeviceParameter.Factory)},
				{DigitalInputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
			};

		/// <summary>
		/// Returns the static dictionary itself rather than a copy, so any change made through it
		/// is seen by every instance.
		/// </summary>
		protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories
		{
			get { return parameterFactories; }
		}
	}
}
