using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Base for an <see cref="ILooksUpComponents"/> which does not support component lookups.
	/// </summary>
	internal abstract class NullDeviceComponentRepository : ILooksUpComponents
	{
        protected NullDeviceComponentRepository() { }
		#region ILooksUpComponents implementation

		/// <summary>
		/// Always throws a <see cref="System.NotSupportedException"/>.
		/// </summary>
		public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
		{
			// Derived classes supply only the contract version and the composed flag; every lookup
			// through this base fails.
			get { throw new System.NotSupportedException(); }
		}

		/// <summary>
		/// Always throws a <see cref="System.NotSupportedException"/>.
		/// </summary>
		RenraTroDeviceComponent ILooksUpComponents.GetComponent(ComponentId componentId)
		{
			// Reached only through the interface, since the member is implemented explicitly.
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Gets the version of the device contract to which the components have been validated.
		/// </summary>
		public abstract Version? ValidatedDeviceContractVersion { get; }

		/// <summary>
		/// Gets a value indicating whether this instance has been composed.
		/// </summary>
		public abstract bool IsComposed { get; }

		#endregion
	}
}
