/*
 * Maps device-level compensated parameter ids to their factory types and exports the lookup as one
 * shared part. Gain is built as an int parameter, and both overload ids are built as logical-or
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.SB_32_24;

using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace SB_32_24.Driver
{
	/// <summary>
	/// The class is not sealed, unlike some sibling lookups. It is still exported once, as a shared
	/// part.
	/// </summary>
	[Export(typeof(ParameterFactoryLookup))][PartCreationPolicy(CreationPolicy.Shared)]
	internal class CompensatedDeviceParameterFactoryLookup : ParameterFactoryLookup<CompensatedDeviceParameterId>
	{
		/// <summary>
		/// RealOverload and Overload share LogicalOrParameterFactory. Owner uses the same
		/// owner-name factory as the per-channel maps.
		/// </summary>
		static readonly Dictionary<CompensatedDeviceParameterId, Type> factories = new Dictionary<CompensatedDeviceParameterId, Type>
		{
			{ CompensatedDeviceParameterId.Gain, typeof(IntParameterFactory) },
			{ CompensatedDeviceParameterId.RealOverload, typeof(LogicalOrParameterFactory) },
			{ CompensatedDeviceParameterId.Overload, typeof(LogicalOrParameterFactory) },
			{ CompensatedDeviceParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory) },
			{ CompensatedDeviceParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
			{ CompensatedDeviceParameterId.Mute, typeof(SwitchParameterFactory) }
		};

		/// <summary>
		/// Returns the static map itself.
		/// </summary>
		protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories => factories;
	}
}
