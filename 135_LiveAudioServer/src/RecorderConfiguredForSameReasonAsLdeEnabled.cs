using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeContracts;
using PRIRORA.DanteBulkIO;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.Severity;

namespace LiveAudioServer
{
  /// <summary>
  /// This provider reports on whether the live-dante-expansion functionality logically requires the use of maximum virtual tie lines
  /// </summary>
  [Export(typeof(IRequiresMaximumVirtualTieLines))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class RecorderConfiguredForSameReasonAsLdeEnabled : IRequiresMaximumVirtualTieLines
  {
    #region Instance Fields

    /// <summary>
    /// Indicates whether this provider's value indicates that LDE functionality is logically enabled
    /// </summary>
    private bool requiresMaximumVtls;

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="RecorderConfiguredForSameReasonAsLdeEnabled"/> class
    /// </summary>
    /// <param name="recorderConfiguration">
    /// The recorder configuration
    /// </param>
    [ImportingConstructor]
    private RecorderConfiguredForSameReasonAsLdeEnabled(DanteExpansionRecorderConfiguration recorderConfiguration)
    {
      // ReSharper disable once AssignNullToNotNullAttribute
      var recorder = recorderConfiguration.Recorder;
      // If the recorder already exists it is used directly; otherwise the first ConfiguredRecorder
      // event supplies it.
      if (recorder != null)
      {
        this.AssignRecorder(recorder);
        return;
      }

      // The lambda stays subscribed, so each ConfiguredRecorder raise attaches handlers to that
      // recorder again.
      recorderConfiguration.ConfiguredRecorder += (_, e) => this.AssignRecorder(e.Recorder);
    }

    /// <summary>
    /// Assigns the given system recorder to listen for its changes
    /// </summary>
    /// <param name="recorder">
    /// The system Recorder
    /// </param>
    private void AssignRecorder(Recorder recorder)
    {
      recorder.RecorderNumberChanging += this.OnRecorderNumberChanging;
      recorder.RecorderNumberChanged += this.OnRecorderNumberChanged;
      // Any non-zero recorder number means maximum VTLs are required.
      this.RequiresMaximumVtls = recorder.RecorderNumber != 0;
    }

    #region Implementation of IRequiresMaximumVirtualTieLines

    /// <summary>
    /// Gets an indication as to whether or not some functionality logically requires the use of maximum virtual tie lines
    /// </summary>
    /// <value>
    /// <see langword="true"/> if some functionality logically requires the use of maximum virtual tie lines; otherwise,
    /// <see langword="false"/>
    /// </value>
    public bool RequiresMaximumVtls
    {
      get
      {
        return this.requiresMaximumVtls;
      }

      private set
      {
        // The event is raised only on a real change, so repeated assignments stay silent.
        if (this.requiresMaximumVtls == value)
        {
          return;
        }

        this.requiresMaximumVtls = value;
        this.RequiresMaximumVtlsChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Informs anyone that's listening that the <see cref="RequiresMaximumVtls"/> property value has changed
    /// </summary>
    public event EventHandler RequiresMaximumVtlsChanged;

    #endregion

    #region Instance Event Handlers

#pragma warning disable IDE1006 // Naming Styles

    /// <summary>
    /// Called when the recorder number is about to change
    /// </summary>
    /// <param name="sender">
    /// The object raising the event
    /// </param>
    /// <param name="e">
    /// The event arguments
    /// </param>
    private void OnRecorderNumberChanging(object sender, IntValueEventArgs e)
    {
      // A non-zero recorder number requires maximum VTLs
      if (e.IntValue != 0)
      {
        // The flag is raised before the change lands, so listeners can widen the VTLs first; it is
        // only lowered once the new number is confirmed as zero.
        this.RequiresMaximumVtls = true;
      }
    }

    /// <summary>
    /// Called when the recorder number has changed
    /// </summary>
    /// <param name="sender">
    /// The object raising the event
    /// </param>
    /// <param name="e">
    /// The event arguments
    /// </param>
    private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
    {
      // The sender is cast to Recorder, so this handler must only be attached to Recorder events.
      var recorder = (Recorder)sender;

      // ReSharper disable once InvertIf
      if (recorder.RecorderNumber == 0)
      {
        this.RequiresMaximumVtls = false;
      }
    }

#pragma warning restore IDE1006 // Naming Styles
    #endregion
  }
}
