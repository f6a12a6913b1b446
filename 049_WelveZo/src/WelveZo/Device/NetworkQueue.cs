/*
 * Abstract component-lookup stub: subclasses supply the validated contract version and the
 * composition flag, while ComponentsById and the explicit GetComponent both throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using Version = PRIRORA.WelveZo.Version;
namespace PRIRORA.WelveZo.Device
{
	internal abstract class NetworkQueue : ILooksUpComponents
	{
		public abstract Version? ValidatedDeviceContractVersion { get; }

		public abstract bool IsComposed { get; }

		public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		RenraTroDeviceComponent ILooksUpComponents.GetComponent(ComponentId componentId)
		{
			throw new NotSupportedException();
		}
	}

}
