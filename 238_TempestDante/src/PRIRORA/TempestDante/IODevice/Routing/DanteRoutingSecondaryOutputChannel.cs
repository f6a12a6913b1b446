/*
 * Wraps one Dante transmit channel as an audio source. Index and the debug name come from the
 * wrapped channel, while RouteName is always "Output" and RoutingPoint is always Source.
 */
using SolteRen.Routing;
using PRIRORA.DanteRouting;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	internal sealed class DanteRoutingSecondaryOutputChannel : IDanteAudioSource
	{
		private readonly DanteDotNet.Routing.TxChannel txChannel;

		public DanteRoutingSecondaryOutputChannel(DanteDotNet.Routing.TxChannel txChannel)
		{
			this.txChannel = txChannel;
		}

		public DanteDotNet.Routing.TxChannel TxChannel
		{
			get
			{
				return this.txChannel;
			}
		}

		public int Index
		{
			get
			{
				return this.TxChannel.Index;
			}
		}

		public string RouteName
		{
			get
			{
				return "Output";
			}
		}

		public NetworkTypes.RoutingAssignerArgs.RoutingPoint RoutingPoint
		{
			get
			{
				return NetworkTypes.RoutingAssignerArgs.RoutingPoint.Source;
			}
		}

		public override string ToString()
		{
			// Object's ToString gives the full type name, so the result is that name followed by
			// the channel's debug name in brackets.
			return string.Format("{0} [{1}]", (object)base.ToString(), (object)this.TxChannel.DebugName);
		}
	}
}
