/*
 * Implements the component lookup interface with both the dictionary property and the explicit
 * lookup throwing NotSupportedException, and leaves the contract version and the composition flag
 * to subclasses.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Represents an empty list of components.
	/// </summary>
	internal abstract class ReferenceSerializerMethodTree : ILooksUpComponents
	{
		public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById => throw new NotSupportedException();

		RenraTroDeviceComponent ILooksUpComponents.GetComponent(ComponentId outputCollection)
		{
			throw new NotSupportedException();
		}

		public abstract Version? ValidatedDeviceContractVersion { get; }

		public abstract bool IsComposed { get; }
	}
}
