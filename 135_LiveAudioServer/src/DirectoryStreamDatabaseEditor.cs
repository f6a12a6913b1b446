/*
 * Publishes the Live Dante Expansion virtual tie-line count as an integer knob function whose
 * allowed range follows two reporters. The lower bound is the highest routed VTL number, or 0 if
 * there is none, and the upper bound is the maximum permitted VTL count.
 * GetGroupedRangesAppropriateToLiveConditions recomputes both bounds on either reporter's event
 * and pushes them with SetGroupedMinMax only when something changed or an update is forced. Value
 * changes reach subscribers through CountChanged, raised from the UpdateHardware override.
 * SetClampToMax can pin the value to its maximum and mark knob input as temporarily invalid until
 * the clamp is released.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace LiveAudioServer
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof (IClampsLiveDanteExpansionVirtualTieLineCount))]
	[Export(typeof (IProvidesLiveDanteExpansionVirtualTieLineCount))]
	internal sealed class DirectoryStreamDatabaseEditor
		: IntRealGenericFunction,
		  IProvidesLiveDanteExpansionVirtualTieLineCount,
		  IClampsLiveDanteExpansionVirtualTieLineCount
	{
		private const ushort
			_vtlNumberBaseZero = 0;

		private static readonly TraceSource
			_traceSource = new SeverityTraceSource (
				"LiveAudioServer.IO.DanteExpansion.DanteExpansionVirtualTieLineCountIntGenericFunction",
				SourceLevels.Information);

		private static readonly String[]
			_keywords =
				{
					"LDEC",
					"LDE VTL count",
					"Live Dante Expansion Virtual Tie Lines count",
				};

		private static readonly FunctionId
			_functionId =
				new FunctionId (
					"VirtualTieLinesCount",
					AssignerRegularity.Central,
					1,
					0);

		private readonly LdeMaxPermittedVtlsReporter
			_ldeMaxPermittedVtlsReporter;
		
		private readonly PRIRORA.DanteBulkIO.Reporting.HighestRoutedLdeVtlNumberReporter _highestRoutedLdeVtlNumberReporter;
		
		/// <summary>
		/// These hold the last bounds passed to SetGroupedMinMax, so bounds that have not changed
		/// are not pushed again.
		/// </summary>
		private uint
			_minValue,
			_maxValue;

		/// <summary>
		/// While this is true, the value is held at MaxScaledValue, including after the maximum
		/// changes.
		/// </summary>
		private bool
			_clampToMax;

		[ImportingConstructor]
		private DirectoryStreamDatabaseEditor (
			LdeMaxPermittedVtlsReporter          ldeMaxPermittedVtlsReporter,
			PRIRORA.DanteBulkIO.Reporting.HighestRoutedLdeVtlNumberReporter highestRoutedLdeVtlNumberReporter)
			: base (new RealValueEventArgs (),
			        0,
			        ldeMaxPermittedVtlsReporter.MaximumVtls,
			        Double.NaN,
			        Double.NaN
			)
		{
			_ldeMaxPermittedVtlsReporter = ldeMaxPermittedVtlsReporter;
			_highestRoutedLdeVtlNumberReporter = highestRoutedLdeVtlNumberReporter;
			_minValue = 0;
			_maxValue = ldeMaxPermittedVtlsReporter.MaximumVtls;

			// Attaches the knob assigner function, which forbids non-linked editing, together with
			// the storage and grouping parts for this function.
			SetFunctions (
				new KnobGenericAssignerFunction (
					_functionId,
					DisplayAs.Knob,
					_keywords,
					this,
					spec: KnobGenericAssignerFunction.LinkBehaviour.ForbidNonlinkedEditing),
				new ShowfileStorageGenericStorage (this, GenericStorageProjectItemType.Default),
				new NoGenericGrouping (this));

			_ldeMaxPermittedVtlsReporter.MaximumVtlsChanged += MaximumVtlsChanged;
			_highestRoutedLdeVtlNumberReporter.NumberOfHighestRoutedLdeVtlChanged += HighestRoutedLdeVtlNumberOnNumberOfHighestRoutedLdeVtlChanged;

			// This call is forced so the bounds are pushed once at construction, even though
			// _minValue and _maxValue may already equal the proposed values.
			GetGroupedRangesAppropriateToLiveConditions (true);
		}

		private void GetGroupedRangesAppropriateToLiveConditions (bool reallyDemandUpdate)
		{
			var ldeMaxPermittedVtlNumber = _ldeMaxPermittedVtlsReporter.MaximumVtls;

			// For example, with VTL 12 as the highest routed and 64 permitted, the pushed range is
			// 12 to 64. When the reporter gives null, the lower bound is 0.
			var proposedMinValue = (ushort) (_highestRoutedLdeVtlNumberReporter.NumberOfHighestRoutedLdeVtl ?? 0);
			if (_minValue != proposedMinValue)
			{
				_minValue = proposedMinValue;
				reallyDemandUpdate = true;
			}

			var proposedValue = ldeMaxPermittedVtlNumber;
			if (_maxValue != proposedValue)
			{
				_maxValue = proposedValue;
				reallyDemandUpdate = true;
			}

			// reallyDemandUpdate arrives true only from the constructor. The event handlers pass
			// false and rely on the comparisons above.
			if (!reallyDemandUpdate)
				return;

			_traceSource.TraceEvent (TraceEventType.Verbose,
			                         TraceId.Nothing,
			                         "Setting grouped min max for VTL to {0} and {1} (value: {2}).",
			                         _minValue,
			                         _maxValue,
			                         CurrentIntValue);
			SetGroupedMinMax (_minValue, _maxValue);
		}

		/// <summary>
		/// This override touches no hardware itself. It traces and raises CountChanged so that
		/// subscribers pick up the new CurrentIntValue.
		/// </summary>
		protected override void UpdateHardware ()
		{
			_traceSource.TraceEvent (TraceEventType.Information,
			                         TraceId.Nothing,
			                         "Announcing change of configured VTL count on LDE to {0} in/out via UpdateHardware.",
			                         CurrentIntValue);
			CountChangedEvent ();
		}

		ushort IProvidesVirtualTieLineCount.Count
		{ get { return (ushort) CurrentIntValue; } }

		private volatile EventHandler
			_countChanged;

		public event EventHandler CountChanged
		{
			add
			{
				EventHandler
					savedHandler,
					currentHandler = _countChanged;

				// This compare-and-swap loop stores the combined delegate only if no other thread
				// replaced the field in the meantime. Otherwise it retries with the newer
				// delegate, so concurrent subscriptions are not lost.
				do
				{
					savedHandler = currentHandler;
					var newHandler = (EventHandler)
					                 Delegate.Combine (savedHandler,
					                                   value);
					currentHandler
						= System.Threading.Interlocked.CompareExchange (ref
						                                                _countChanged,
						                                                newHandler,
						                                                savedHandler
						                                                );
				} while (savedHandler != currentHandler);
			}
			remove
			{
				EventHandler
					savedHandler,
					currentHandler = _countChanged;

				do
				{
					savedHandler = currentHandler;
					var newHandler = (EventHandler)
					                 Delegate.Remove (savedHandler,
					                                  value);
					currentHandler
						= System.Threading.Interlocked.CompareExchange (ref _countChanged,
						                                                newHandler,
						                                                savedHandler);
				} while (savedHandler != currentHandler);
			}
		}

		private void CountChangedEvent ()
		{
			// The handler is copied to a local so that a concurrent removal cannot make the field
			// null between the check and the call.
			var handler = _countChanged;
			if (handler != null)
				handler (this, EventArgs.Empty);
		}

		bool IClampsLiveDanteExpansionVirtualTieLineCount.SetClampToMax (bool clamp)
		{
			// Returns false when the request matches the current state, so callers can tell
			// whether anything changed.
			if (_clampToMax == clamp)
				return false;

			_clampToMax = clamp;

			// Turning the clamp off leaves the value at the maximum; only the input validity is
			// restored.
			if (_clampToMax)
				SetValue (new RealValueEventArgs (MaxScaledValue), false, FunctionNewValueOrigin.Internal);

			// While clamped, the knob input is marked TemporarilyInvalid. Releasing the clamp
			// marks it Valid again.
			GenericAssignerFunction.SetInputValidity ((_clampToMax ? InputValidity.TemporarilyInvalid : InputValidity.Valid),
			                                          acceptingGroup: true);
			return true;
		}

		private void MaximumVtlsChanged (Object          sender,
		                                 EventArgs       e)
		{
			// The bounds are refreshed first, and only then is a clamped value moved to
			// MaxScaledValue.
			GetGroupedRangesAppropriateToLiveConditions (false);
			if (_clampToMax) SetValue (new RealValueEventArgs (MaxScaledValue), false, FunctionNewValueOrigin.Internal);
		}

		private void HighestRoutedLdeVtlNumberOnNumberOfHighestRoutedLdeVtlChanged (Object sender, EventArgs e)
		{
			GetGroupedRangesAppropriateToLiveConditions (false);
		}
	}
}
