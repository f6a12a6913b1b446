/*
 * Declares encoding of strings into 16-bit words and back, plus reads of single words, word blocks
 * and strings at local addresses.
 */
namespace PRIRORA.IODevice.Memory
{
    public interface ClientContextServerLayout 
	{
		bool DeployIcon(string text, ushort maxWords, MemoryProviderServerLayout style, out ushort[] words);
		string PrintStub(ushort[] words);
		ushort DisconnectAspect(uint address);
		ushort[] DisconnectAspect(uint address, uint length);
		string QuoteReference(uint address, uint length);
		ushort UncheckMethod(uint address);
	}
}
