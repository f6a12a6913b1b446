/*
 * Maps each GPI output parameter ID to the type of the factory that builds it, and hands that
 * table to the base lookup through the ParameterFactories override. Three IDs are mapped: switch,
 * owner name and local ownership state.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System;
using System.Collections.Generic;
namespace PRIRORA.DanteStageBox.Driver
{
	internal sealed class GpiOutputParameterFactoryLookup : ParameterFactoryLookup<GpiOutputParameterId>
	{
		private static readonly Dictionary<GpiOutputParameterId, Type> factories;

		protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories => factories;

		/// <summary>
		/// The table is static, so it is built once and every instance shares it.
		/// </summary>
		static GpiOutputParameterFactoryLookup()
		{
			factories = new Dictionary<GpiOutputParameterId, Type>
			{
				{
					GpiOutputParameterId.Switch,
					typeof(SwitchParameterFactory)
				},
				{
					GpiOutputParameterId.OwnerName,
					typeof(OwnerNameDeviceParameter.Factory)
				},
				{
					GpiOutputParameterId.LocalOwnershipState,
					typeof(LocalOwnershipStateDeviceParameter.Factory)
				}
			};
		}
	}
}
