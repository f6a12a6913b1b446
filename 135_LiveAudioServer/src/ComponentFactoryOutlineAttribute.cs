/*
 * Exposes the configured Live Dante Expansion virtual tie line count as an integer knob function
 * stored server-side in the showfile. Its range runs from the highest currently routed VTL number
 * up to the maximum the reporter permits. Events from both limit sources re-run UpdateLimits,
 * which reapplies the grouped minimum and maximum only when one of them changed. When the value is
 * applied, UpdateHardware raises CountChanged for readers of Count. A clamp switch pins the value
 * to the maximum, marks the input as clamped, and re-pins it whenever the permitted maximum
 * changes.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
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
    [Export(typeof(IProvidesLiveDanteExpansionVirtualTieLineCount))]
    [Export(typeof(IClampsLiveDanteExpansionVirtualTieLineCount))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ComponentFactoryOutlineAttribute : IntRealGenericFunction, IProvidesLiveDanteExpansionVirtualTieLineCount,
        IProvidesVirtualTieLineCount, IClampsLiveDanteExpansionVirtualTieLineCount
    {
        #region Private Fields

        private readonly LdeMaxPermittedVtlsReporter mMaxPermittedVtlsReporter;

        /// <summary>
        /// These cached limits let UpdateLimits skip SetGroupedMinMax when neither source has
        /// changed.
        /// </summary>
        private uint mLastMinimum;
        private uint mLastMaximum;

        [ImportingConstructor]
        // ReSharper disable once UnusedMember.Local
        private ComponentFactoryOutlineAttribute(LdeMaxPermittedVtlsReporter maxPermittedVtlsReporter) : base(new RealValueEventArgs(), 0, maxPermittedVtlsReporter.MaximumVtls)
        {
            mMaxPermittedVtlsReporter = maxPermittedVtlsReporter;
            mLastMinimum = 0;
            mLastMaximum = maxPermittedVtlsReporter.MaximumVtls;

            SetFunctions(
                new KnobGenericAssignerFunction(
                InitialFunctionId, DisplayAs.QuarterIntegers, CategorySet, this, false),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ServerSide),
                new NoGenericGrouping(this));

            mMaxPermittedVtlsReporter.MaximumVtlsChanged += OnMaximumVtlsChanged;

            // mDynamicMaxDetector comes from a field initialiser, which runs before the
            // constructor body, so it already exists here.
            mDynamicMaxDetector.NumberOfHighestRoutedLdeVtlChanged += OnHighestRoutedVtlChanged;
            // The force flag is needed because the cache was just filled with 0 and the reporter's
            // maximum. With nothing routed an unforced call would see no change and never apply
            // the limits.
            UpdateLimits(true);
        }

        #endregion

        #region Private Functions

        private void UpdateLimits(bool force)
        {
            // A null highest routed number means nothing is routed, giving a minimum of 0. For
            // example, with VTL 12 routed and 64 permitted, the limits become 12 and 64.
            ushort detectedMax = mDynamicMaxDetector.NumberOfHighestRoutedLdeVtl ?? 0;
            uint maximumVtls = mMaxPermittedVtlsReporter.MaximumVtls;

            bool changedLimits = false;
            if (mLastMinimum != detectedMax)
            {
                mLastMinimum = detectedMax;
                changedLimits = true;
            }
            if (mLastMaximum != maximumVtls)
            {
                mLastMaximum = maximumVtls;
                changedLimits = true;
            }

            // Both comparisons run before this check, so the cache is updated even on a forced
            // call.
            if (!force && !changedLimits) return;
            
            tracer.TraceEvent(TraceEventType.Verbose, 0, "Setting grouped min max for VTL to {0} and {1} (value: {2}).", mLastMinimum, mLastMaximum, CurrentIntValue);
            SetGroupedMinMax(mLastMinimum, mLastMaximum);
        }

        protected override void UpdateHardware()
        {
            tracer.TraceEvent(TraceEventType.Information, 0, "Announcing change of configured VTL count on LDE to {0} in/out via UpdateHardware.", CurrentIntValue);
            // CountChanged is raised from UpdateHardware, so consumers hear of the count when the
            // function applies its value.
            RaiseCountChanged();
        }

        #region Fields

        private readonly HighestRoutedLdeVtlNumberReporter mDynamicMaxDetector = new HighestRoutedLdeVtlNumberReporter();

        private static readonly TraceSource tracer =
            new SeverityTraceSource(
                "LiveAudioServer.IO.DanteExpansion.DanteExpansionVirtualTieLineCountIntGenericFunction",
                SourceLevels.Information);

        private static readonly string[] CategorySet =
        {
            "LDEC",
            "LDE VTL count",
            "Live Dante Expansion Virtual Tie Lines count"
        };
        #endregion

        #region IProvidesVirtualTieLineCount Members

        ushort IProvidesVirtualTieLineCount.Count => (ushort) CurrentIntValue;

        public event EventHandler CountChanged;

        private void RaiseCountChanged()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            EventHandler localCopy = CountChanged;
            if (localCopy != null) localCopy(this, EventArgs.Empty);
        }

        #endregion

        #region Internal Properties

        private bool clampToMax;

        bool IClampsLiveDanteExpansionVirtualTieLineCount.SetClampToMax(bool clamp)
        {
            // It returns false when the clamp state is unchanged, so callers can tell whether
            // anything happened.
            if (clampToMax == clamp) return false;

            clampToMax = clamp;

            if (clampToMax)
            {
                // On enabling, the value jumps to the scaled maximum. On disabling, the value
                // stays where it is and only the input validity returns to Active.
                SetValue(new RealValueEventArgs(MaxScaledValue), false, FunctionNewValueOrigin.PreRestoringShowfile);
            }

            GenericAssignerFunction.SetInputValidity(clampToMax ? InputValidity.ClampedSourceMixed : InputValidity.Active, true);
            return true;
        }

        #endregion

        #region Private Event Handlers

        private void OnMaximumVtlsChanged(object sender, EventArgs e)
        {
            UpdateLimits(false);

            // While clamped, a new permitted maximum is followed at once, after UpdateLimits has
            // applied the new range.
            if (clampToMax) SetValue(new RealValueEventArgs(MaxScaledValue), false, FunctionNewValueOrigin.PreRestoringShowfile);
        }

        private void OnHighestRoutedVtlChanged(object sender, EventArgs e)
        {
            UpdateLimits(false);
        }

        /// <summary>
        /// This is used by the constructor's knob function. Static initialisers complete before any
        /// instance is created, so its place at the end of the class does not matter.
        /// </summary>
        private static readonly FunctionId InitialFunctionId = new FunctionId("VirtualTieLinesCount", AssignerRegularity.PublicRegular, 1);

        #endregion
        #endregion
    }
}
