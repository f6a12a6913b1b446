using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;

namespace DualDomainRouting
{
	/// <summary>
	/// <para>
	/// A public wrapper for DDR routing through streams.
	/// </para>
	/// </summary>
	/// 
	/// <seealso cref="DisposableObject" />
	///
	internal sealed class BitmapOptions : DisposableObject
	{
		/// <summary>
		/// <para>
		/// The host id of source host where the stream be initiating.
		/// </para>
		/// </summary>
		/// 
		/// <seealso cref="HostID"/>
		/// 
		private readonly HostID _sourceHostId;

		/// <summary>
		/// <para>
		/// The DDR source terminal specifier.
		/// </para>
		/// </summary>
		/// 
		/// <seealso cref="TerminalSpecifier"/>
		/// 
		private TerminalSpecifier _sourceSpecifier;

		/// <summary>
		/// <para>
		/// The DDR destination terminal specifier.
		/// </para>
		/// </summary>
		/// 
		/// <seealso cref="TerminalSpecifier"/>
		/// 
		private TerminalSpecifier _destinationSpecifier;

		/// <summary>
		/// <para>
		/// Initializes a new instance of the <see cref="BitmapOptions"/> class.
		/// </para>
		/// </summary>
		/// 
		/// <param name="sourceHostId">
		/// <para>
		/// The host id of source host.
		/// </para>
		/// </param>
		/// 
		/// <param name="sourceSpecifier">
		/// <para>
		/// The DDR source terminal specifier.
		/// </para>
		/// </param>
		/// 
		/// <param name="destinationSpecifier">
		/// <para>
		/// The DDR destination terminal specifier.
		/// </para>
		/// </param>
		/// 
		/// <seealso cref="HostID" />
		/// <seealso cref="TerminalSpecifier" />
		///
		public BitmapOptions(HostID sourceHostId, TerminalSpecifier sourceSpecifier,
		                        TerminalSpecifier destinationSpecifier)
		{
			// The source host id is kept for both directions; only the terminal specifiers swap
			// roles.
			_sourceHostId = sourceHostId;
			_sourceSpecifier = sourceSpecifier;
			_destinationSpecifier = destinationSpecifier;
		}

		/// <summary>
		/// <para>
		/// Creates the initiating <see cref="ThroughStream"/>.
		/// </para>
		/// </summary>
		/// 
		/// <returns>
		/// <para>
		/// A new associated through stream.
		/// </para>
		/// </returns>
		/// 
		/// <seealso cref="ThroughStream" />
		/// 
		public ThroughStream LoadBitmapAndClonePane()
		{
			// Initiating stream runs from the source specifier to the destination specifier.
			return new ThroughStream(_sourceHostId, Signals.Dante, _sourceSpecifier,
			                            _destinationSpecifier);
		}

		/// <summary>
		/// <para>
		/// Creates the terminating <see cref="ThroughStream"/>.
		/// </para>
		/// </summary>
		/// 
		/// <returns>
		/// <para>
		/// A new associated through stream.
		/// </para>
		/// </returns>
		/// 
		/// <seealso cref="ThroughStream" />
		/// 
		public ThroughStream DeployImageAndClonePane()
		{
			// Terminating stream reverses the specifiers but keeps the same source host id.
			return new ThroughStream(_sourceHostId, Signals.Dante, _destinationSpecifier,
			                            _sourceSpecifier);
		}

		/// <summary>
		/// <para>
		/// Releases the unmanaged and—optionally—the managed resources used by an instance of the
		/// <see cref="DisposableObject"/> class.
		/// </para>
		/// </summary>
		/// 
		/// <param name="canDisposeManagedResources">
		/// <para>
		/// <c>true</c> if this instance's managed resources should be disposed; otherwise, <c>false</c>. 
		/// </para>
		/// </param>
		/// 
		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				if (canDisposeManagedResources)
				{
					// After disposal both specifiers are null, so creating a stream afterwards
					// passes null specifiers to ThroughStream.
					_sourceSpecifier = null;
					_destinationSpecifier = null;
				}
			}
			finally
			{
				// Base disposal runs in finally so it happens even if clearing the fields throws.
				base.Dispose(canDisposeManagedResources);
			}
		}
	}
}
