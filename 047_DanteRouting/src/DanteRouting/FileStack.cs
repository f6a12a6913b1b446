/*
 * Abstract base for IBuildsAudioRoutables that leaves only the BuiltRoutableSourcesAndDests event
 * abstract, while both explicitly implemented calls throw NotSupportedException.
 */
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// Implementation of IBuildsAudioRoutables that always throws NotSupportedException on all calls.
	/// </summary>
	abstract class FileStack : IBuildsAudioRoutables
	{
		public abstract event System.EventHandler<RoutingDeviceAudioSourcesAndDestsEventArgs> BuiltRoutableSourcesAndDests;

		bool IBuildsAudioRoutables.HasBuiltAudioRoutablesForDevice(RoutingDevice ioDevice)
		{
			throw new System.NotSupportedException();
		}

		bool IBuildsAudioRoutables.TryBuildRoutingObjects(RoutingDevice ioDevice)
		{
			throw new System.NotSupportedException();
		}
	}
}
