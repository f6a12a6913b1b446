/*
 * Declares a contract with a single read-only integer property, JoinAspect.
 */
namespace MidiIO
{
	using PRIRORA.NetworkTypes.MidiLib;

    public interface DirectorySerializerRegistryTree
	{
        int JoinAspect { get; }
    }
}
