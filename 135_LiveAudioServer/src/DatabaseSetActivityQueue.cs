/*
 * Keeps the Live Dante Expansion virtual tie line count as a knob-assignable integer function and
 * tells listeners when it changes. The allowed range runs from the highest routed VTL number (or 0
 * when none is reported) up to the maximum permitted VTLs. Both limits are read again whenever
 * either reporter raises its change event. A clamp flag pins the value to the maximum, and the pin
 * is applied again when the maximum changes. Changes from the generic function framework arrive
 * through UpdateHardware, which raises CountChanged.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;

namespace LiveAudioServer
{
	/// <summary>
	/// Manages and reports the VTL count of the LDE.
	/// </summary>
	[Export]
	[Export(typeof(IClampsLiveDanteExpansionVirtualTieLineCount))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IProvidesLiveDanteExpansionVirtualTieLineCount))]
	internal sealed class DatabaseSetActivityQueue : IntRealGenericFunction, IProvidesLiveDanteExpansionVirtualTieLineCount, IClampsLiveDanteExpansionVirtualTieLineCount, IProvidesVirtualTieLineCount
	{
		private static readonly TraceSource TraceSource = new SeverityTraceSource("LiveAudioServer.IO.DanteExpansion.DanteExpansionVirtualTieLineCountIntGenericFunction", SourceLevels.Information);
		/// <summary>
		/// Passed to the knob assigner function as the value's descriptions.
		/// </summary>
		private static readonly string[] DanteValueReasons = {"LDEC", "LDE VTL count", "Live Dante Expansion Virtual Tie Lines count"};
		/// <summary>
		/// One function per network IO card, created with index 1.
		/// </summary>
		private static readonly FunctionId VirtualTieLinesFunctionId = new FunctionId("VirtualTieLinesCount", AssignerRegularity.PerNetworkIOCard, 1);
		private const ushort MinNumberOfVirtualTieLines = 0;
		private readonly LdeMaxPermittedVtlsReporter _ldeMaxPermittedVtlsReporter;
		/// <summary>
		/// Holds the unscaled range last sent to SetGroupedMinMax, so a change is pushed only when
		/// a limit really differs.
		/// </summary>
		private uint _minUnscaled;
		private uint _maxUnscaled;

		/// <summary>Whether the value is clamped to the maximum.</summary>
		private bool _clampToMaximum;

		/// <summary>
		/// Created here rather than imported, so this instance has its own reporter of the highest
		/// routed VTL.
		/// </summary>
		private readonly HighestRoutedLdeVtlNumberReporter _highestRoutedLdeVtlNumReporter = new HighestRoutedLdeVtlNumberReporter();

		/// <summary>
		/// Starts the base range at 0 to the current maximum. The last step passes true so that
		/// SetGroupedMinMax runs at least once, even though the fields already match the reporters.
		/// </summary>
		[ImportingConstructor]
		private DatabaseSetActivityQueue(LdeMaxPermittedVtlsReporter ldeMaxPermittedVtlsReporter)
			: base(new RealValueEventArgs(), 0d, ldeMaxPermittedVtlsReporter.MaximumVtls, double.NaN, double.NaN, false)
		{
			this._ldeMaxPermittedVtlsReporter = ldeMaxPermittedVtlsReporter;

			this._minUnscaled = MinNumberOfVirtualTieLines;

			this._maxUnscaled = ldeMaxPermittedVtlsReporter.MaximumVtls;

			this.SetFunctions(new KnobGenericAssignerFunction(VirtualTieLinesFunctionId, DisplayAs.DisplayAsInt, DanteValueReasons, this), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc), new NoGenericGrouping(this));

			ldeMaxPermittedVtlsReporter.MaximumVtlsChanged += this.OnMaximumVtlsChanged;
			this._highestRoutedLdeVtlNumReporter.NumberOfHighestRoutedLdeVtlChanged += this.OnHighestRoutedVtlChanged;

			this.UpdateMainDisplayRange(true);
		}

		ushort IProvidesVirtualTieLineCount.Count
		{
			// Narrowing cast of the current value to ushort.
			get { return (ushort)base.CurrentIntValue; }
		}

		public event EventHandler CountChanged;

		private void OnCountChanged()
		{
			var eventHandler = this.CountChanged;
			if (eventHandler != null)
				eventHandler(this, EventArgs.Empty);
		}

		/// <summary>Updates the minimum and maximum range according to the latest controller state information.</summary>
		private void UpdateMainDisplayRange(bool expectSetGroupedMinMax)
		{
			ushort? highestRoutedVtl = this._highestRoutedLdeVtlNumReporter.NumberOfHighestRoutedLdeVtl;

			// When a VTL is routed, the minimum becomes its number. For example, if the highest
			// routed VTL is 12, the count cannot be set below 12. With nothing routed, the minimum
			// falls back to 0.
			var minNumberOfVirtualTieLines = (ushort) (highestRoutedVtl ?? MinNumberOfVirtualTieLines);
			var newMaxUnscaled = this._ldeMaxPermittedVtlsReporter.MaximumVtls;
			var madeRangeChange = false;

			if (this._minUnscaled != minNumberOfVirtualTieLines)
			{
				this._minUnscaled = minNumberOfVirtualTieLines;
				madeRangeChange = true;
			}

			if (this._maxUnscaled != newMaxUnscaled)
			{
				this._maxUnscaled = newMaxUnscaled;
				madeRangeChange = true;
			}

			// Event-driven calls pass false and stop here when neither limit moved. The
			// constructor passes true to force the push.
			if (!expectSetGroupedMinMax && !madeRangeChange)
				return;

			TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Setting grouped min max for VTL to {0} and {1} (value: {2}).", this._minUnscaled, this._maxUnscaled, this.CurrentIntValue);
			base.SetGroupedMinMax(this._minUnscaled, this._maxUnscaled);
		}

		/// <summary>This method should be implemented to communicate with the engine and update it with the current value.</summary>
		protected override void UpdateHardware()
		{
			// No engine call is made here; the only effect is raising CountChanged for
			// subscribers.
			TraceSource.TraceEvent(TraceEventType.Information, 0, "Announcing change of configured VTL count on LDE to {0} in/out via UpdateHardware.", this.CurrentIntValue);
			this.OnCountChanged();
		}

		bool IClampsLiveDanteExpansionVirtualTieLineCount.SetClampToMax(bool clampToMax)
		{
			// Returns false and does nothing when the flag already has that value. Otherwise it
			// returns true.
			if (this._clampToMaximum == clampToMax)
				return false;
			this._clampToMaximum = clampToMax;
			// Is clamped to min/max, we set the active value accordingly to emphasise this.
			if (this._clampToMaximum)
				this.SetValue(new RealValueEventArgs((double) base.MaxScaledValue), false);
			// While clamped, the knob input is marked invalid. Turning the clamp off marks it
			// valid again, but the value is left where the clamp set it.
			base.GenericAssignerFunction.SetInputValidity(this._clampToMaximum ? InputValidity.InputInvalid : InputValidity.InputValid);
			return true;
		}

		private void OnMaximumVtlsChanged(object sender, EventArgs e)
		{
			// Refreshes the range first, then moves a clamped value to the maximum scaled value.
			UpdateMainDisplayRange(false);
			if (this._clampToMaximum)
				SetValue(new RealValueEventArgs(MaxScaledValue), false);
		}

		private void OnHighestRoutedVtlChanged(object sender, EventArgs eventArgs)
		{
			UpdateMainDisplayRange(false);
		}
	}
}
