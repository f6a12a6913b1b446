/*
 * Enumerates connection phases, with Unknown as the zero default value.
 */
namespace PRIRORA.IODevice
{
	public enum ConnectionState
	{
        Unknown, //0
        Disconnected, //1
        Connecting,  //2
		Connected, //3
	}
}
