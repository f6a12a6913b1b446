/*
 * Decides whether a source and destination address pair can be joined by looking both up in the
 * domains manager and comparing the signals each carries. The result is a Result code, and the
 * shared signal type is passed back on success. Audio pairs must also share a sample rate unless
 * an option allows a mismatch. Disposal sets a flag and drops the context and domains references,
 * after which CheckSignalCompatibility throws.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Validates the signal compatibility of two addresses.
	/// </summary>
	internal sealed class EmulatorDesignerConditionSet
		: DisposableObject
	{
		/// <summary>
		/// Shared by all instances; its switch is set to Warning, so the verbose entry trace below
		/// is skipped unless the level is raised.
		/// </summary>
		private static readonly TraceSource Trace = new SeverityTraceSource(
			"RoutingEngine.SignalCompatibilityChecker",
			SourceLevels.Warning);

		private IRoutingContext context;
		private DomainsManager domains;
		/// <summary>
		/// Marked volatile so that a Dispose call made on another thread is seen by the check at
		/// the start of CheckSignalCompatibility.
		/// </summary>
		private volatile bool isDisposed;

		/// <summary>
		/// Instantiates a new instance of the <see cref="EmulatorDesignerConditionSet"/> class
		/// using the specified context.
		/// </summary>
		/// <param name="context">
		/// A routing context.
		/// </param>
		public EmulatorDesignerConditionSet(IRoutingContext context)
		{
			this.context = context;
			this.domains = this.context.NetManager.Domains;
		}

		/// <summary>
		/// Checks whether a pair of addresses is signal compatible.
		/// </summary>
		/// <param name="pair">
		/// A pair of addresses.
		/// </param>
		/// <param name="carriedSignals">
		/// Receives the signals carried by the addresses.
		/// </param>
		/// <return>
		/// The result of the test.
		/// </return>
		public Result CheckSignalCompatibility(
			ToolbarSiteConditionSet pair,
			out Signals carriedSignals)
		{
			if (this.isDisposed)
			{
				throw new ObjectDisposedException("SignalCompatibilityChecker");
			}

			// Wrapped in a delegate so the decorated string, which needs domain lookups, is only
			// built when a trace is actually written.
			Func<string> tracePairConditionSet = () => pair.ToDecoratedString(this.context.NetManager, DecoratedStringFlags.None);

			if (Trace.Switch.ShouldTrace(TraceEventType.Verbose))
			{
				Trace.TraceEvent(
					TraceEventType.Verbose,
					0,
					"CheckSignalCompatibility(" + tracePairConditionSet() + ").");
			}

			// Assigned before any return because it is an out parameter; it stays None on every
			// failure path.
			carriedSignals = Signals.None;

			var validatedSource = this.domains.GetDomain(pair.Source.Address);
			var validatedSourceAsSignalCarrier = validatedSource as ICarriesSignals;
			if (validatedSourceAsSignalCarrier == null)
			{
				Trace.TraceEvent(
					TraceEventType.Warning,
					0,
					"CheckSignalCompatibility({0}): source does not carry signals.",
					tracePairConditionSet());

				return Result.InsufficientSourceResources;
			}

			var validatedDest = this.domains.GetDomain(pair.Dest.Address);
			var validatedDestAsSignalCarrier = validatedDest as ICarriesSignals;
			if (validatedDestAsSignalCarrier == null)
			{
				Trace.TraceEvent(
					TraceEventType.Warning,
					0,
					"CheckSignalCompatibility({0}): dest does not carry signals.",
					tracePairConditionSet());

				return Result.InsufficientDestinationResources;
			}

			var sourceSignals = validatedSourceAsSignalCarrier.CarriedSignals;
			var destSignals = validatedDestAsSignalCarrier.CarriedSignals;
			// Requires exact equality of the two Signals values, not just overlap.
			if (sourceSignals != destSignals)
			{
				Trace.TraceEvent(
					TraceEventType.Warning,
					0,
					"CheckSignalCompatibility({0}): domains are incompatible ({1}->{2}).",
					tracePairConditionSet(),
					sourceSignals,
					destSignals);

				return Result.IncompatibleSignals;
			}

			carriedSignals = sourceSignals;
			if (carriedSignals == Signals.Audio)
			{
				SampleRate[] sampleRates;
				// SampleRate.None means the two domains share no rate; the rates it puts in the
				// array are used only for the warning text.
				if (this.context.NetManager.GetCommonAudioSampleRate(
						new[] { validatedSource, validatedDest },
						out sampleRates) == SampleRate.None)
				{
					Trace.TraceEvent(
						TraceEventType.Warning,
						0,
						"CheckSignalCompatibility({0}): domains have incompatible audio sample "
						+ "rates {1}",
						tracePairConditionSet(),
						this.ListSampleRates(sampleRates));

					// With the option enabled, the mismatch is only logged, and the method falls
					// through to Ok.
					if (!Options.Options.AllowsRoutesWithMismatchedAudioSampleRates)
					{
						return Result.MismatchedSampleRates;
					}
				}
			}

			// Non-audio pairs reach this point directly, because they skip the sample-rate check.
			return Result.Ok;
		}

		private string ListSampleRates(IEnumerable<SampleRate> sampleRates)
		{
			var stringBuilder = new StringBuilder();
			foreach (var sampleRate in sampleRates)
			{
				stringBuilder.Append("[").Append(sampleRate).Append("]");
			}

			return stringBuilder.ToString();
		}

		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				// Set before the references are cleared, so later calls throw
				// ObjectDisposedException instead of using null fields.
				this.isDisposed = true;
				if (canDisposeManagedResources)
				{
					this.context = null;
					this.domains = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
	}
}
