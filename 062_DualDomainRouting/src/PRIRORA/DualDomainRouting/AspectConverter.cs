/*
 * Holds one host ID plus a TDM terminal and a Dante terminal, and builds audio ThroughStreams
 * between the two terminals in either direction. Each create method returns a new stream object on
 * every call. SplitSymbolAndClearCommand yields TDM-to-Dante first and then Dante-to-TDM. Dispose
 * clears both terminal references but keeps the host ID.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.DualDomainRouting
{
	internal sealed class StreamConfiguration : DisposableObject
	{
		#region Constructors

		public StreamConfiguration (HostID hostID, TerminalSpecifier tdmTerminal, TerminalSpecifier danteTerminal)
		{
			_hostID = hostID;
			_tdmTerminal = tdmTerminal;
			_danteTerminal = danteTerminal;
		}

		#endregion

		#region Private Methods

		public ThroughStream CreateTdmToDanteStream() => new ThroughStream (_hostID, Signals.Audio, _tdmTerminal, _danteTerminal);

		public ThroughStream CreateDanteToTdmStream() => new ThroughStream (_hostID, Signals.Audio, _danteTerminal, _tdmTerminal);

		#endregion

		#region Methods

		/// <summary>
		/// This is a lazy iterator, so a stream is only built when the caller enumerates it.
		/// Enumerating the result twice therefore builds four separate stream objects.
		/// </summary>
		public IEnumerable<ThroughStream> SplitSymbolAndClearCommand()
		{
			yield return CreateTdmToDanteStream();
			yield return CreateDanteToTdmStream();
		}

		#endregion

		#region DisposableObject

		protected override void Dispose (bool disposing)
		{
			try
			{
				if (disposing)
				{
					_tdmTerminal = null;
					_danteTerminal = null;
				}
			}
			finally
			{
				// Base disposal is in the finally block so that it runs even if the clearing above
				// throws.
				base.Dispose (disposing);
			}
		}

		#endregion

		#region Private Fields

		private readonly HostID _hostID;
		private TerminalSpecifier _tdmTerminal;
		private TerminalSpecifier _danteTerminal;

		#endregion
	}
}
