/*
 * A shared integer generic function holds the configured virtual tie line count and is exported as
 * itself and as the count provider and clamping interfaces. Its range runs from the highest routed
 * tie line number, or zero when none is reported, up to the maximum permitted count. The range is
 * refreshed on either reporter's change event. UpdateHardware announces committed values through
 * CountChanged, and SetClampToMax can pin the value to the maximum.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace LiveAudioServer
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	[Export(typeof(IProvidesLiveDanteExpansionVirtualTieLineCount))]
	[Export(typeof(IClampsLiveDanteExpansionVirtualTieLineCount))]
	internal sealed class SymbolResolverGroupAttribute : IntRealGenericFunction, IProvidesLiveDanteExpansionVirtualTieLineCount, IClampsLiveDanteExpansionVirtualTieLineCount
	{
		private static readonly TraceSource sm_Log = new SeverityTraceSource("LiveAudioServer.IO.DanteExpansion.DanteExpansionVirtualTieLineCountIntGenericFunction", SourceLevels.Information);

		private static readonly string[] sm_TextFilter = new[]
			{
				"LDEC",
				"LDE VTL count",
				"Live Dante Expansion Virtual Tie Lines count"
			};

		private static readonly FunctionId sm_FunctionId = new FunctionId("VirtualTieLinesCount", AssignerRegularity.PlatinumAssignerRegularity, 1, 0);

		private const ushort sm_DontModifyVtlCount = default(ushort);
		private readonly LdeMaxPermittedVtlsReporter m_MaximumVtlsReporter;
		private readonly HighestRoutedLdeVtlNumberReporter m_RoutedHighestVtlNumberReporter;
		private uint m_MinimumCount;
		private uint m_MaximumCount;
		private bool m_ClampToMax;

		[ImportingConstructor]
		private SymbolResolverGroupAttribute(LdeMaxPermittedVtlsReporter maxPermittedVtlsReporter, HighestRoutedLdeVtlNumberReporter highestRoutedLdeVtlNumberReporter)
			: base(new RealValueEventArgs(), 0, maxPermittedVtlsReporter.MaximumVtls)
		{
			m_MaximumVtlsReporter = maxPermittedVtlsReporter;
			m_RoutedHighestVtlNumberReporter = highestRoutedLdeVtlNumberReporter;

			m_MinimumCount = 0;
			m_MaximumCount = maxPermittedVtlsReporter.MaximumVtls;

			var assignerFunction = new KnobGenericAssignerFunction(sm_FunctionId, DisplayAs.GenericSpinnerDisplayAs, sm_TextFilter, this, false, ScaleType.LinearScale,
			                                                       double.NaN, double.NaN, 1, DisplayUnits.NaturalDisplayUnits,
			                                                       KnobGenericAssignerFunction.LinkBehaviour.DontLink) /* don't persist */;
			var storage = new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.BlacklightControllerProjectItemType);
			SetFunctions(assignerFunction, storage, new NoGenericGrouping(this));

			maxPermittedVtlsReporter.MaximumVtlsChanged += HandleMaximumVtlsChanged;
			highestRoutedLdeVtlNumberReporter.NumberOfHighestRoutedLdeVtlChanged += HandleNumberOfHighestRoutedLdeVtlChanged;

			const bool forced = true;
			// Forcing makes SetGroupedMinMax run even when the fields already match the base
			// range, for example when no tie line is routed.
			UpdateMinAndMax(forced);
		}

		private void UpdateMinAndMax(bool forced)
		{
			var newMinimumCount = m_RoutedHighestVtlNumberReporter.NumberOfHighestRoutedLdeVtl ?? default(ushort);
			var newMaximumCount = m_MaximumVtlsReporter.MaximumVtls;

			var somethingChanged = false;
			if (m_MinimumCount != newMinimumCount)
			{
				m_MinimumCount = newMinimumCount;
				somethingChanged = true;
			}
			if (m_MaximumCount != newMaximumCount)
			{
				m_MaximumCount = newMaximumCount;
				somethingChanged = true;
			}

			// Without force, the range is resent only when it changes. With a stored range of 0
			// and 64, a routed highest of 10 sets the minimum to 10 and calls SetGroupedMinMax(10,
			// 64). A second call with the same reports returns here.
			if (!forced && !somethingChanged)
			{
				return;
			}

			sm_Log.TraceEvent(TraceEventType.Verbose, 0, "Setting grouped min max for VTL to {0} and {1} (value: {2}).", m_MinimumCount, m_MaximumCount, CurrentIntValue);
			SetGroupedMinMax(m_MinimumCount, m_MaximumCount, null, null);
		}

		protected override void UpdateHardware()
		{
			sm_Log.TraceEvent(TraceEventType.Information, 0, "Announcing change of configured VTL count on LDE to {0} in/out via UpdateHardware.", CurrentIntValue);
			OnCountChanged();
		}

		ushort IProvidesVirtualTieLineCount.Count
		{
			// The current integer value is narrowed to ushort by an explicit cast.
			get { return (ushort)(CurrentIntValue); }
		}

		public event EventHandler CountChanged;

		private void OnCountChanged()
		{
			var handler = CountChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		bool IClampsLiveDanteExpansionVirtualTieLineCount.SetClampToMax(bool clamp)
		{
			// Returns false and changes nothing when the requested clamp state is already set.
			// True means the state flipped.
			if (m_ClampToMax == clamp)
			{
				return false;
			}
			m_ClampToMax = clamp;

			if (m_ClampToMax)
			{
				// Turning clamping on moves the value to MaxScaledValue, and turning it off leaves
				// the value where it is.
				SetValue(new RealValueEventArgs(MaxScaledValue), false);
			}
			// InputValidityA marks the clamped state and InputValidityB the unclamped one.
			GenericAssignerFunction.SetInputValidity(m_ClampToMax ? InputValidity.InputValidityA : InputValidity.InputValidityB, true);
			return true;
		}

		private void HandleMaximumVtlsChanged(object sender, EventArgs e)
		{
			var forced = false;
			UpdateMinAndMax(forced);

			// A new maximum moves the value only while clamped. When unclamped, only the range is
			// updated.
			if (!m_ClampToMax)
			{
				return;
			}
			SetValue(new RealValueEventArgs(MaxScaledValue), false);
		}

		private void HandleNumberOfHighestRoutedLdeVtlChanged(object sender, EventArgs e)
		{
			var forced = false;
			// A new highest routed number refreshes the range but never sets the value directly.
			UpdateMinAndMax(forced);
		}
	}
}
