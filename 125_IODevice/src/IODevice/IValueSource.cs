/*
 * Exposes a double Value together with a ValueChanged event that carries no extra data.
 */
namespace PRIRORA.IODevice
{
	public interface IValueSource
	{
		event System.EventHandler ValueChanged;
		double Value { get; }
	}
}
