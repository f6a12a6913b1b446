/*
 * Holds a host ID and two terminals, and builds new audio through-streams between them on each
 * call. The forward stream runs from the first terminal to the second, and the reverse stream runs
 * the opposite way. Disposal clears both terminal references.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace DualDomainRouting
{
	internal sealed class TieLineStreams : DisposableObject
	{
		readonly HostID hostId;

		TerminalSpecifier firstTerminal;

		TerminalSpecifier secondTerminal;

		public TieLineStreams(HostID hostId, TerminalSpecifier firstTerminal, TerminalSpecifier secondTerminal)
		{
			this.hostId = hostId;
			this.firstTerminal = firstTerminal;
			this.secondTerminal = secondTerminal;
		}

		public ThroughStream CreateForwardStream()
		{
			return new ThroughStream(hostId, Signals.AUDIO, firstTerminal, secondTerminal);
		}

		public ThroughStream CreateReverseStream()
		{
			return new ThroughStream(hostId, Signals.AUDIO, secondTerminal, firstTerminal);
		}

		/// <summary>
		/// Terminals are cleared only on explicit disposal, and the finally block makes sure the
		/// base disposal still runs.
		/// </summary>
		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				if (canDisposeManagedResources)
				{
					firstTerminal = null;
					secondTerminal = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
	}
}
