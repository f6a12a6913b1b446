/*
 * Leaves composition status and contract version to subclasses, while the component map and the
 * lookup throw NotSupportedException.
 */
using System;
using System.Collections.Generic;

using PRIRORA.WelveZo.Implementation;

namespace PRIRORA.WelveZo.Device
{
	internal abstract class StubTree : ILooksUpComponents
	{
		public abstract Nullable<Version> ValidatedDeviceContractVersion { get; }
		public abstract bool IsComposed { get; }

		public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
		{
			get { throw new NotSupportedException(); }
		}

		RenraTroDeviceComponent ILooksUpComponents.GetComponent(ComponentId componentId)
		{
			throw new NotSupportedException();
		}
	}
}
