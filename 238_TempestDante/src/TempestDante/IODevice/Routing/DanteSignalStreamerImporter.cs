#region Std Usings

using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

#endregion

#region Proj Usings

using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using PRIRORA.UtilsLib.Platform.Composition;

#endregion

namespace PRIRORA.TempestDante.IODevice.Routing
{
	using Streamers = IEnumerable < IStreamsSignalTypes >;

	/// <summary>
	/// Imports standard signal streamers as a collection.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DanteSignalStreamerImporter : InitComponentImporter < IProvidesDanteDeviceSignalStreamer >
	{
		#region Components

		/// <summary>
		/// Returns the signal streamers of the providers discovered by MEF
		/// </summary>
		public Streamers SignalStreamers
		{
			get
			{
				// Deferred query: each read of this property enumerates the providers again.
				var streamers = from provider in Components
				                                  select provider.SignalStreamer;
				// Callers that enumerate twice run the query twice.
				return streamers;
			}
		}

		#endregion
	}
}
