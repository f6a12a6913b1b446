/*
 * Maps GPI output parameter ids to factory types. The sync board gets the shared switch factory,
 * and owner name and local ownership state get the ownership parameter factories.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace MadiBridge.Driver {
	internal sealed class ProcessResolverDirectoryManager : ParameterFactoryLookup<GpiOutputParameterId> {
		/// <summary>
		/// Unlike the GPI input table, which has only the switch entry, this one adds the two
		/// ownership parameters. The GPI output device IO is the IO type that implements IOwnable.
		/// </summary>
		private static readonly Dictionary<GpiOutputParameterId, Type> parameterFactories = new Dictionary<GpiOutputParameterId, Type> {
			{
				GpiOutputParameterId.SyncBoard,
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

		protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories {
			get {
				return parameterFactories;
			}
		}
	}
}
