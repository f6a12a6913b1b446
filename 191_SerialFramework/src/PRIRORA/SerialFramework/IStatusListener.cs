/*
 * Declares a contract for objects exposing a readable and writable status text.
 */
namespace PRIRORA.SerialFramework
{
	public interface IStatusListener
	{
		string StatusString { get; set; }
	}
}
