using System;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Base class for the service that builds (optional) Dante IO devices from Dante domain schema.
	/// </summary>
	internal abstract class ConfigFactoryActivityService : IBuildsDeviceDriversFromDomainSchema
	{
		/// <summary>
		/// Derived classes must replace this; the base implementation always throws.
		/// </summary>
		bool IBuildsDeviceDriversFromDomainSchema.BuildDeviceDriverFromDomainSchema(Host host)
		{
			throw new NotSupportedException();
		}

		public abstract bool IsReady { get; }
		public abstract event EventHandler IsReadyChanged;
	}
}
