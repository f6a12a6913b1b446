/*
 * Gives callers access to a host's Services object.
 */
namespace PRIRORA.IODevice
{
	public interface IServiceProviderHost
	{
		Utils.RegistrySerializerStubLoader Services { get; }
	}
}
