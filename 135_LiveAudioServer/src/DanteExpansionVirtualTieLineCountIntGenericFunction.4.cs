using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.Severity;

namespace LiveAudioServer
{
  /// <summary>
  /// This function lets show engineers configure the number of LDE VTLs being transmitted between their tie lines and their main console.
  /// </summary>
  [Export(typeof(IProvidesLiveDanteExpansionVirtualTieLineCount))]
  [Export(typeof(IClampsLiveDanteExpansionVirtualTieLineCount))]
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class DanteExpansionVirtualTieLineCountIntGenericFunction
    : IntRealGenericFunction, IProvidesLiveDanteExpansionVirtualTieLineCount, IClampsLiveDanteExpansionVirtualTieLineCount
  {
    // If this is set to 1, we record info to the log gizmo!
    private const ushort logEnabled = 0;

    /// <summary>
    /// Our trace source
    /// </summary>
    private static readonly TraceSource trace = new SeverityTraceSource(
      "LiveAudioServer.IO.DanteExpansion.DanteExpansionVirtualTieLineCountIntGenericFunction",
      true);

    /// <summary>
    /// The name of this function
    /// </summary>
    private static readonly string[] name = new string[] { "LDEC", "LDE VTL count", "Live Dante Expansion Virtual Tie Lines count" };

    /// <summary>
    /// This function's function Id
    /// </summary>
    private static readonly FunctionId functionId
      = new FunctionId("VirtualTieLinesCount", AssignerRegularity.UpdateHardwareWhenInMemoryChange, 1);

    /// <summary>
    /// Its MaximumVtls supplies both the initial upper bound passed to the base class and every
    /// later upper bound set by SetRange.
    /// </summary>
    private readonly MaximumPermittedVtlsReporter maximumPermittedVtlsReporter;

    private readonly HighestRoutedLdeVtlNumberReporter highestRoutedLdeVtlNumberReporter;

    /// <summary>
    /// The lower bound tracks the highest routed VTL number, so the count can never be set below a
    /// VTL that is still routed.
    /// </summary>
    private uint minumimValue;
    private uint maximumValue;

    /// <summary>
    /// When true, the count is pinned to the current maximum and re-pinned whenever that maximum
    /// changes.
    /// </summary>
    private bool clampCount;

    /// <summary>
    /// Backing delegate for CountChanged, updated only through compare-and-swap in the accessors so
    /// that concurrent subscribers are not lost.
    /// </summary>
    private EventHandler countChanged;

    /// <summary>
    /// Initializes a new instance of the <see cref="DanteExpansionVirtualTieLineCountIntGenericFunction"/> class
    /// </summary>
    /// <param name="maximumPermittedVtlsReporter">
    /// A provider of the maximum permitted VTLs
    /// </param>
    /// <param name="highestRoutedLdeVtlNumberReporter">
    /// A class that reports the highest routed LDE VTL number
    /// </param>
    [ImportingConstructor]
    private DanteExpansionVirtualTieLineCountIntGenericFunction(
      MaximumPermittedVtlsReporter maximumPermittedVtlsReporter,
      HighestRoutedLdeVtlNumberReporter highestRoutedLdeVtlNumberReporter)
      : base(new RealValueEventArgs(), 0, maximumPermittedVtlsReporter.MaximumVtls)
    {
      this.maximumPermittedVtlsReporter = maximumPermittedVtlsReporter;
      this.highestRoutedLdeVtlNumberReporter = highestRoutedLdeVtlNumberReporter;
      // These cached bounds let SetRange detect a change; the forced call at the end of the
      // constructor still pushes them once.
      this.minumimValue = 0;
      this.maximumValue = maximumPermittedVtlsReporter.MaximumVtls;
      this.SetFunctions(
        new KnobGenericAssignerFunction(
          functionId,
          DisplayAs.VTLS,
          name,
          this,
          false,
          ScaleType.Linear,
          double.NaN,
          double.NaN,
          1,
          DisplayUnits.Integer),
        new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.LiveDanteExpansionMaxVTLs),
        new NoGenericGrouping(this));
      // Subscribing before the first SetRange means a bound change from here on is reflected in
      // the grouped range.
      this.maximumPermittedVtlsReporter.MaximumVtlsChanged += this.OnMaximumVtlsChanged;
      this.highestRoutedLdeVtlNumberReporter.NumberOfHighestRoutedLdeVtlChanged +=
        this.OnNumberOfHighestRoutedLdeVtlChanged;
      // Forced because the cached bounds may already equal the reporters' values, and the range
      // must still be applied at least once.
      this.SetRange(true);
    }
    #region Implementation of IProvidesLiveDanteExpansionVirtualTieLineCount

    /// <summary>
    /// Gets the count
    /// </summary>
    ushort PRIRORA.LiveDanteExpansion.DualDomain.IProvidesLiveDanteExpansionVirtualTieLineCount.Count =>
      (ushort)this.CurrentIntValue;

    /// <summary>
    /// Informs whoever is listening that the listening provider's count has changed
    /// </summary>
    public event EventHandler CountChanged
    {
      add
      {
        // Lock-free add: retry until no other thread has replaced the delegate between the read
        // and the swap.
        var initialValue = this.countChanged;
        EventHandler sampled;
        EventHandler combinedValue;
        do
        {
          // CompareExchange returns the value it found; if that differs from the sample, another
          // thread won and the combine is redone on its result.
          sampled = initialValue;
          combinedValue = (EventHandler)Delegate.Combine(sampled, value);
          initialValue = Interlocked.CompareExchange(ref this.countChanged, combinedValue, sampled);
        }
        while (!ReferenceEquals(initialValue, sampled));
      }

      remove
      {
        // Same retry loop as add, using Delegate.Remove; removing a handler that is not subscribed
        // leaves the delegate unchanged.
        var initialValue = this.countChanged;
        EventHandler sampled;
        EventHandler combinedValue;
        do
        {
          sampled = initialValue;
          combinedValue = (EventHandler)Delegate.Remove(sampled, value);
          initialValue = Interlocked.CompareExchange(ref this.countChanged, combinedValue, sampled);
        }
        while (!ReferenceEquals(initialValue, sampled));
      }
    }

    /// <summary>
    /// Raises the <see cref="CountChanged"/> event
    /// </summary>
    private void RaiseCountChanged()
    {
      // The null-conditional reads the field once, so a handler removed concurrently cannot cause
      // a null invocation.
      this.countChanged?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    #region Implementation of IClampsLiveDanteExpansionVirtualTieLineCount

    /// <summary>
    /// Sets the clamp-to-max flag
    /// </summary>
    /// <param name="clampToMax">
    /// The clamp-to-max flag
    /// </param>
    /// <returns>
    /// <see langword="true"/> if the new value differs from the old value; otherwise, <see langword="false"/>
    /// </returns>
    bool IClampsLiveDanteExpansionVirtualTieLineCount.SetClampToMax(bool clampToMax)
    {
      // Returns false without side effects when the flag is unchanged, so callers can tell whether
      // anything was reapplied.
      if (this.clampCount == clampToMax)
      {
        return false;
      }

      this.clampCount = clampToMax;
      if (this.clampCount)
      {
        // Turning the clamp on snaps the count to the maximum immediately; turning it off leaves
        // the current value where it is.
        this.SetValue(new RealValueEventArgs(this.MaxScaledValue), false);
      }

      // The input validity shown to the user follows the clamp flag, and the change is applied in
      // both directions.
      this.GenericAssignerFunction.SetInputValidity(
        this.clampCount ? InputValidity.InvalidInputFieldsEditable : InputValidity.ValidInputFieldsNotEditable,
        true);
      return true;
    }

    #endregion

    #region Instance Event Handlers

#pragma warning disable IDE1006 // Naming Styles

    /// <summary>
    /// Called when the maximum VTLs has changed
    /// </summary>
    /// <param name="sender">
    /// The object raising the event
    /// </param>
    /// <param name="e">
    /// The event arguments
    /// </param>
    private void OnMaximumVtlsChanged(object sender, EventArgs e)
    {
      // The range is updated before clamping so that MaxScaledValue already reflects the new
      // maximum.
      this.SetRange();
      if (this.clampCount)
      {
        this.SetValue(new RealValueEventArgs(this.MaxScaledValue), false);
      }
    }

    /// <summary>
    /// Called when the number of the highest routed LDE VTL changes
    /// </summary>
    /// <param name="sender">
    /// The object raising the event
    /// </param>
    /// <param name="e">
    /// The event arguments
    /// </param>
    private void OnNumberOfHighestRoutedLdeVtlChanged(object sender, EventArgs e)
    {
      // Only the minimum can move here; the clamp is not reapplied because the maximum is
      // unchanged.
      this.SetRange();
    }

#pragma warning restore IDE1006 // Naming Styles
    #endregion

    #region Utils

    /// <summary>
    /// Sets the range of the control
    /// </summary>
    private void SetRange(bool forceChange = false)
    {
      // A null highest routed number means nothing is routed, so the minimum falls to 0.
      var newMinimum = this.highestRoutedLdeVtlNumberReporter.NumberOfHighestRoutedLdeVtl ?? 0;
      var newMaximum = this.maximumPermittedVtlsReporter.MaximumVtls;
      var valueChanged = false;
      if (this.minumimValue != newMinimum)
      {
        this.minumimValue = newMinimum;
        valueChanged = true;
      }

      if (this.maximumValue != newMaximum)
      {
        this.maximumValue = newMaximum;
        valueChanged = true;
      }

      // Skips the trace and the SetGroupedMinMax call unless a bound moved or the caller forced
      // it.
      if (!forceChange && !valueChanged)
      {
        return;
      }

      trace.TraceEvent(
        TraceEventType.Information,
        logEnabled,
        "Setting grouped min max for VTL to {0} and {1} (value: {2}).",
        this.minumimValue,
        this.maximumValue,
        this.CurrentIntValue);
      // The minimum is not compared against the maximum here; a routed number above MaximumVtls is
      // passed through as given.
      this.SetGroupedMinMax(this.minumimValue, this.maximumValue);
    }

    /// <summary>
    /// Updates the VTL count on the hardware
    /// </summary>
    protected override void UpdateHardware()
    {
      SeverityTraces.SystemEventTrace.TraceEvent(
        TraceEventType.Information,
        logEnabled,
        "Announcing change of configured VTL count on LDE to {0} in/out via UpdateHardware.",
        this.CurrentIntValue);

      // Listeners learn of a count change only when the base class pushes the value to hardware,
      // not on every in-memory edit.
      this.RaiseCountChanged();
    }

    #endregion
  }
}
