/*
 * Decides, for the Dante protocol, which origin streams receive a streaming slot. Audio and
 * control signals get no allocation, the other listed signal kinds are all given slot 0, and any
 * signal not listed throws. Through streams are never allocated.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante;

namespace PRIRORA.DanteRouting
{
	[Export(typeof(IAllocatesStreamingResources))]
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DanteStreamingResourceAllocator : IAllocatesStreamingResources
	{
		public DanteStreamingResourceAllocator()
		{
		}

		CommunicationsProtocol IAllocatesStreamingResources.Protocol => DanteCommunicationsProtocol.Instance;

		bool IAllocatesStreamingResources.AllocateForOriginStream(StreamingResourceSpecification specification, Address address)
		{
			switch (specification.Signal)
			{
				case Signals.Audio:
				case Signals.Control:
					// Returning false means no slot is written into the specification for these
					// signals.
					return false;
				case Signals.DisplayPort:
				case Signals.Serial232DataBidi:
				case Signals.EmberPlusBidi:
				case Signals.SdiHdSd3GOrUhd6G:
					specification.Slot = DefaultSlot;
					return true;
				default:
					// Thrown for any Signals value not named in the cases above.
					throw new ArgumentOutOfRangeException();
			}
		}

		bool IAllocatesStreamingResources.AllocateForThroughStream(StreamingResourceSpecification specification, IStreamsOut precedingStream)
		{
			return false;
		}

		/// <summary>
		/// This single value is written for every allocated origin stream, whatever its signal.
		/// </summary>
		private const short DefaultSlot = 0;
	}
}
