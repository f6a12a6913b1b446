/*
 * Exposes channel counts, an enabled flag, lookup of a channel by index and a setter that takes
 * all channel states as one boolean array.
 */
namespace PRIRORA.IODevice
{
	public interface IChannelBank
	{
		bool IsEnabled { get; }
		int InputCount { get; }
		int OutputCount { get; }
        TemplateContextRegistryTree GetChannel(int index);
        void SetChannelStates(bool[] states);
	}

}
