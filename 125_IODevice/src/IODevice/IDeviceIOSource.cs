/*
 * Exposes a sequence of device I/O collections for callers to enumerate.
 */
using System.Collections.Generic;

namespace PRIRORA.IODevice
{
	public interface IDeviceIOSource
	{
		IEnumerable<TemplateSerializerRegistryTree> DeviceIOCollections { get; }
	}
}
