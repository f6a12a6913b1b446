/*
 * Maps GPI output parameter ids to factory types: Red goes to a switch factory, plus owner-name
 * and ownership-state factories. The input lookup lacks these two, and they match the ownable
 * GpiOutputDeviceIO.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace MadiBridge.Driver
{
	internal sealed class GpiOutputParameterFactoryLookup:
		ParameterFactoryLookup<GpiOutputParameterId>
	{
		/// <summary>
		/// Static and shared by all instances. A duplicate key would throw during type
		/// initialization.
		/// </summary>
		private static readonly Dictionary<GpiOutputParameterId, Type> parameterFactories = 
			new Dictionary<GpiOutputParameterId, Type>
			{
				{GpiOutputParameterId.Red, typeof(SwitchParameterFactory)},
        {GpiOutputParameterId.OwnOwner, typeof(OwnerNameDeviceParameter.Factory)},
        {GpiOutputParameterId.OwnState, typeof(LocalOwnershipStateDeviceParameter.Factory)}
			};

		protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories
		{
			get { return parameterFactories; }
		}
	}
}
