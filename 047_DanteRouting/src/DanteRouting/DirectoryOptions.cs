/*
 * Abstract base whose explicit ILooksUpAudioRoutablesByChannel members each throw
 * NotSupportedException, so a subclass that does not reimplement the interface inherits lookups
 * that always fail.
 */
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// Implementation of ILooksUpAudioRoutablesByChannel that always throws NotSupportedException on all calls.
	/// </summary>
	abstract class DirectoryOptions : ILooksUpAudioRoutablesByChannel
	{
		RoutingDeviceAudioSourcesAndDests ILooksUpAudioRoutablesByChannel.GetAudioSourcesAndDests(RoutingDevice ioDevice)
		{
			throw new System.NotSupportedException();
		}

		IDanteAudioSource ILooksUpAudioRoutablesByChannel.LookupAudioSource(TxChannel txChannel)
		{
			throw new System.NotSupportedException();
		}

		IDanteAudioDest ILooksUpAudioRoutablesByChannel.LookupAudioDest(RxChannel rxChannel)
		{
			throw new System.NotSupportedException();
		}
	}
}
