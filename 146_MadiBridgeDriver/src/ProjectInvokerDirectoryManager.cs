/*
 * Maps the only GPI input parameter id, the sync board, to the shared switch parameter factory.
 * Inputs carry no ownership parameters, unlike the output table.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Construction;

namespace MadiBridge.Driver {
	internal sealed class ProjectInvokerDirectoryManager : ParameterFactoryLookup<GpiInputParameterId> {
		private static readonly Dictionary<GpiInputParameterId, Type> parameterFactories = new Dictionary<GpiInputParameterId, Type> {
			{
				GpiInputParameterId.SyncBoard,
				typeof(SwitchParameterFactory)
			}
		};

		/// <summary>
		/// Returns the shared static table, not a copy.
		/// </summary>
		protected override Dictionary<GpiInputParameterId, Type> ParameterFactories {
			get {
				return parameterFactories;
			}
		}
	}
}
