using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.AssignerLib.FunctionViewer;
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
    /// <summary>
    /// Lives in the BulkIO audio server. Lets the controller set the configured  max in-VTL and out-VTL counts on the LDE device.
    /// After firmware version 1.4, the LDE dynamically sizes its bulk connections to the actual number of VTLs
    /// in the network, instead of allocating resources for the configured max. By finding the highest VTL
    /// number that is actually routed to or from an LDE device, it can automatically reconfigure itself to the
    /// relevant connection counts.
    /// 
    /// This function driver used to report the LDE's configured max VTLs count, however the implicit assumption
    /// that that number refers to the number of currently routed VTLs is wrong.
    ///
    /// So in addition to the configured max VTLS count, this driver now also reports the highest VTL number
    /// with an actual route from the LDE device. That VTL number must never exceed the configured max. To ensure
    /// that, this driver lets the controller clamp the value it sends to the LDE device to the configured maximum
    /// VTL count.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesLiveDanteExpansionVirtualTieLineCount))]
    [Export(typeof(IClampsLiveDanteExpansionVirtualTieLineCount))]
    internal sealed class BuilderTypeEditorSerializer : IntRealGenericFunction, IProvidesLiveDanteExpansionVirtualTieLineCount , IProvidesVirtualTieLineCount, IClampsLiveDanteExpansionVirtualTieLineCount
    {
        /// <summary>
        /// Grouped minimum used when no highest-routed VTL number is reported.
        /// </summary>
        private const ushort DefaultGroupedMin = 0;

        private readonly LdeMaxPermittedVtlsReporter mMaxPermittedVtlsReporter;
        private readonly HighestRoutedLdeVtlNumberReporter mHighestRoutedVtlReporter;
        private uint mGroupedMin;
        private uint mGroupedMax;
        private bool mClampToMax;

        [ImportingConstructor]
        private BuilderTypeEditorSerializer(LdeMaxPermittedVtlsReporter maxPermittedVtlsReporter, HighestRoutedLdeVtlNumberReporter highestRoutedVtlReporter)
            : base(new RealValueEventArgs(), 0, maxPermittedVtlsReporter.MaximumVtls)
        {
            mMaxPermittedVtlsReporter = maxPermittedVtlsReporter;
            mHighestRoutedVtlReporter = highestRoutedVtlReporter;
            mGroupedMin = DefaultGroupedMin;
            mGroupedMax = maxPermittedVtlsReporter.MaximumVtls; // Replaced with grouped max once initialisation is complete

            // Registers a linear integer knob stepping by 1, showfile storage, and no grouping for
            // this function.
            SetFunctions(
                new KnobGenericAssignerFunction(FunctionIdentifier, DisplayAs.Int, ChildOptions, this,
                    false, ScaleType.Linear, double.NaN, double.NaN, 1),
                new ShowfileStorageGenericStorage(this),
                new NoGenericGrouping(this));

            // Both reporters feed the grouped range, so a change in either recomputes it.
            mMaxPermittedVtlsReporter.MaximumVtlsChanged += MaximumVtlsChangedHandler;
            mHighestRoutedVtlReporter.NumberOfHighestRoutedLdeVtlChanged += NumberOfHighestRoutedLdeVtlChangedHandler;
            // Forced so the grouped range is pushed at least once even when it matches the
            // constructor values.
            SetGroupedMinMaxViaGenericFunctionBase(true);
        }

        private static readonly TraceSource Tracer = new SeverityTraceSource("LiveAudioServer.IO.DanteExpansion.DanteExpansionVirtualTieLineCountIntGenericFunction");
        private static readonly string[] ChildOptions = { "LDEC", "LDE VTL count", "Live Dante Expansion Virtual Tie Lines count" };
        private static readonly FunctionId FunctionIdentifier = new FunctionId("VirtualTieLinesCount", AssignerRegularity.NetworkIO, 1);

        #region privates

        /// <summary>
        /// Updates, if appropriate, this driver's grouped Min/Max values with the highest VTL number with a route and the present configured max VTL count.
        /// The Min value falls back to zero when no highest-routed VTL number is available.
        /// </summary>
        /// <param name="forceUpdate">If true, update the grouped Min/Max values regardless of whether they would actually change.</param>
        private void SetGroupedMinMaxViaGenericFunctionBase(bool forceUpdate)
        {
            // The grouped minimum follows the highest routed VTL, so the count cannot be set below
            // a VTL in use. For example, with VTL 12 routed and a max of 32, the range is 12 to
            // 32.
            var highestRoutedVtlReported = mHighestRoutedVtlReporter.NumberOfHighestRoutedLdeVtl;
            var newMin = highestRoutedVtlReported ?? DefaultGroupedMin;
            var newMax = mMaxPermittedVtlsReporter.MaximumVtls;

            var somethingChanged = false;
            if (mGroupedMin != newMin)
            {
                mGroupedMin = newMin; somethingChanged = true;
            }
            if (mGroupedMax != newMax)
            {
                mGroupedMax = newMax; somethingChanged = true;
            }

            // Without forcing, SetGroupedMinMax is only called when min or max actually changed.
            if (!forceUpdate && !somethingChanged)
                return;

            Tracer.TraceEvent(TraceEventType.Verbose, 0, "Setting grouped min max for VTL to {0} and {1} (value: {2}).", mGroupedMin, mGroupedMax, CurrentIntValue);
            SetGroupedMinMax(mGroupedMin, mGroupedMax);            
        }

        /// <summary>
        /// Raising CountChanged here makes a hardware update announce the new count to consumers.
        /// </summary>
        protected override void UpdateHardware()
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "Announcing change of configured VTL count on LDE to {0} in/out via UpdateHardware.", CurrentIntValue);
            OnCountChanged();
        }

        #region IProvidesVirtualTieLineCount members

        /// <summary>
        /// Narrowing cast; the value is kept within the range whose maximum comes from a
        /// ushort-sized VTL count.
        /// </summary>
        ushort IProvidesVirtualTieLineCount.Count
        {
            get { return (ushort) CurrentIntValue; }
        }

        public event EventHandler CountChanged;

        private void OnCountChanged()
        {
            var handlers = CountChanged;

            if (handlers != null)
                handlers(this, EventArgs.Empty);
        }

        #endregion

        #region IClamps... members

        /// <summary>
        /// Returns false when the state is unchanged, true when it toggled.
        /// </summary>
        bool IClampsLiveDanteExpansionVirtualTieLineCount.SetClampToMax(bool clamp)
        {    
            if (mClampToMax == clamp)
                return false;

            mClampToMax = clamp;

            // When clamping is on, the value is pinned to the current maximum; turning it off
            // leaves the value where it is.
            if (mClampToMax)
                SetValue(new RealValueEventArgs(MaxScaledValue));

            // Marks the input as legally overridden while clamped so the control shows the value
            // is not user-set.
            GenericAssignerFunction.SetInputValidity(mClampToMax ? InputValidity.LegallyOverridden : InputValidity.Good);
            return true;
        }

        #endregion

        /// <summary>
        /// The range is updated first so that, when clamping, MaxScaledValue reflects the new
        /// maximum.
        /// </summary>
        private void MaximumVtlsChangedHandler(object sender, EventArgs e)
        {
            SetGroupedMinMaxViaGenericFunctionBase(false);
            if (mClampToMax)
                SetValue(new RealValueEventArgs(MaxScaledValue));
        }

        private void NumberOfHighestRoutedLdeVtlChangedHandler(object sender, EventArgs e)
        {
            SetGroupedMinMaxViaGenericFunctionBase(false);
        }

        #endregion
    }
}
