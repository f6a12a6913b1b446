using System;
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// A helper class which looks up device components via their ComponentIds. This is shared between the
	/// WelveZoDevice and the WelveZoDeviceComponents.
	/// </summary>
	internal abstract class AssemblyAttributeActivityQueue : ILooksUpComponents
	{
		/// <summary>
		/// from ILooksUpComponents: gets a dictionary indexed by component id containing all components on the
		/// present device. Not supported.
		/// </summary>
		public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
		{
			get
			{
				// Always throws, so code that enumerates components, such as the synchroniser,
				// cannot be given this type.
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// from ILooksUpComponents: Looks up a component. Not supported.
		/// </summary>
		RenraTroDeviceComponent ILooksUpComponents.GetComponent(ComponentId componentId)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// gets the validated contract version of the device, if any.
		/// </summary>
		public abstract Version? ValidatedDeviceContractVersion { get; }

		/// <summary>
		/// from ILooksUpComponents: gets whether this device has finished composing its components.
		/// </summary>
		public abstract bool IsComposed { get; }
	}
}
