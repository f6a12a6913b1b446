/*
 * Asks for redundancy to be turned on or off, and returns a bool for the request.
 */
namespace PRIRORA.IODevice
{
	public interface IRedundancyControl
	{
		bool RequestSetRedundancyEnabled(bool redundancyEnabled);
	}
}
