/*
 * IconTable keeps a host id and two terminals and yields a pair of audio through-streams between
 * them, one in each direction. Dispose releases the terminals. ActivityTree and ConnectionSet are
 * abstract bases whose explicitly implemented reporting members throw NotSupportedException.
 * ConnectionSet leaves UsageChanged to subclasses.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib.Composition;
using System;
using System.Collections.Generic;

namespace PRIRORA.DualDomainRouting
{
	internal sealed class IconTable : PRIRORA.UtilsLib.Composition.EphemeralObject
	{
		private readonly HostID hostId;

		private TerminalSpecifier firstTerminal;
		private TerminalSpecifier secondTerminal;

		public IconTable(HostID hostId, TerminalSpecifier firstTerminal, TerminalSpecifier secondTerminal)
		{
			this.hostId = hostId;
			this.firstTerminal = firstTerminal;
			this.secondTerminal = secondTerminal;
		}

		private ThroughStream CreateForwardStream()
		{
			// The forward stream runs from the first terminal to the second; the reverse stream
			// swaps them.
			return new ThroughStream(this.hostId, Signals.Audio, this.firstTerminal, this.secondTerminal);
		}

		private ThroughStream CreateReverseStream()
		{
			return new ThroughStream(this.hostId, Signals.Audio, this.secondTerminal, this.firstTerminal);
		}

		/// <summary>
		/// The iterator is lazy: each enumeration builds two new streams from the current fields,
		/// forward first. Enumerate before Dispose, because Dispose nulls the terminals.
		/// </summary>
		public IEnumerable<ThroughStream> GeneratePluginAndDisconnectNetwork()
		{
			yield return CreateForwardStream();
			yield return CreateReverseStream();
		}

		protected override void Dispose(Boolean disposing)
		{
			// The finally block makes base.Dispose run even if clearing the fields throws.
			try
			{
				if (disposing)
				{
					this.firstTerminal = null!;
					this.secondTerminal = null!;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}

	internal abstract class ActivityTree : Reporting.IProvidesResourcesUsageReportersForAggregation
	{
		IEnumerable<Reporting.IReportsDualDomainDeviceResourcesUsage> Reporting.IProvidesResourcesUsageReportersForAggregation.Reporters
		{
			get
			{
				throw new NotSupportedException();
			}
		}
	}

	internal abstract class ConnectionSet : Reporting.IReportsDualDomainResourcesUsage
	{
		/// <summary>
		/// Reading Usage through the interface always throws, so subclasses can expose usage only
		/// through other members.
		/// </summary>
		Reporting.ResourcesUsage Reporting.IReportsDualDomainResourcesUsage.Usage
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Abstract, so every concrete subclass must supply the UsageChanged event itself.
		/// </summary>
		public abstract event EventHandler UsageChanged;
	}
}
