/*
 * Maps each supported Classification to a Type, and creates a device from such a type, an owner
 * and an integer index.
 */
using PRIRORA.NetworkTypes.IODevice;
using System;
using System.Collections.Generic;

namespace PRIRORA.IODevice
{
	public interface IDeviceFactory
	{
		Dictionary<Classification, Type> SupportedClassifications { get; }
		ContextLayoutRegistryTree CreateDevice(Type deviceType, ActionCollectionRegistryTree owner, int index);
	}
}
