/*
 * Wraps one Dante receive channel as an audio destination. Index and the debug name come from the
 * wrapped channel, while RouteName is always "Input" and RoutingPoint is always Destination.
 */
using SolteRen.Routing;
using PRIRORA.DanteRouting;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	internal sealed class DanteRoutingSecondaryInputChannel : IDanteAudioDest
	{
		private readonly DanteDotNet.Routing.RxChannel rxChannel;

		public DanteRoutingSecondaryInputChannel(DanteDotNet.Routing.RxChannel rxChannel)
		{
			this.rxChannel = rxChannel;
		}

		public DanteDotNet.Routing.RxChannel RxChannel
		{
			get
			{
				return this.rxChannel;
			}
		}

		public int Index
		{
			get
			{
				return this.RxChannel.Index;
			}
		}

		public string RouteName
		{
			get
			{
				return "Input";
			}
		}

		public NetworkTypes.RoutingAssignerArgs.RoutingPoint RoutingPoint
		{
			get
			{
				return NetworkTypes.RoutingAssignerArgs.RoutingPoint.Destination;
			}
		}

		public override string ToString()
		{
			// Object's ToString gives the full type name, so the result is that name followed by
			// the channel's debug name in brackets.
			return string.Format("{0} [{1}]", (object)base.ToString(), (object)this.RxChannel.DebugName);
		}
	}
}
