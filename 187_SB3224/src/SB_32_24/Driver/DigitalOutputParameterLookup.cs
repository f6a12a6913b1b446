/*
 * Maps each per-output parameter id to its factory type, matching the input lookup entry for entry
 * except that the two ownership ids are absent.
 */
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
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
	internal sealed class DigitalOutputParameterLookup : ParameterFactoryLookup<DigitalOutputParameterId>
    {
		public DigitalOutputParameterLookup() : base()
		{
		}

		/// <summary>
		/// The keys mirror the input side's label, reset, meter slot, overload and take entries,
		/// with OutputTextLabelName in place of InputTextLabelName. As on the input side, a
		/// repeated key throws during type initialisation.
		/// </summary>
		private static readonly Dictionary<DigitalOutputParameterId, Type> parameterFactories =
			new Dictionary<DigitalOutputParameterId, Type>
			{
				{DigitalOutputParameterId.OutputTextLabelName, typeof(StringParameterFactory)},
				{DigitalOutputParameterId.LabelName, typeof(StringParameterFactory)},
				{DigitalOutputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory)},
				{DigitalOutputParameterId.LevelMasterLabel, typeof(MeterSlotParameterFactory)},
				{DigitalOutputParameterId.SignalOverloadFlag, typeof(SignalOverloadFlagParameterFactory)},
				{DigitalOutputParameterId.OverselectedTakeFlag, typeof(SwitchParameterFactory)},
			};

		/// <summary>
		/// The same static instance is returned on each call, so every instance of this lookup
		/// shares one table.
		/// </summary>
		protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories
		{
			get { return parameterFactories; }
		}
	}//DigitalOutputParameterLookup
}
