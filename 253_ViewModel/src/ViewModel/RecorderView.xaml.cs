using System;
using System.Collections.Generic;
using System.Windows.Input;

using PRIRORA.UIFramework.Assigner;

namespace ViewModel
{
  /// <summary>
  /// View-model for an IO track
  /// </summary>
  internal class RecorderHostViewModel : PRIRORA.UIFramework.ViewModel, PRIRORA.ViewModel.IO.IHostsRecorder, PRIRORA.UIFramework.Assigner.ILoadsWithinAssignerSpace
  {
    /// <summary>
    /// Initialise a new instance of the RecorderHostViewModel class
    /// </summary>
    /// <param name="name">Name of the IO object</param>
    public RecorderHostViewModel(string name)
    {
      // The children are registered with the base view-model as they are created. The fields are
      // assigned inline so the handlers below can be attached.
      AddChildren(new PRIRORA.UIFramework.ViewModel[] { nameViewModel = new PRIRORA.ViewModel.IO.NameViewModel(), Recorder = new PRIRORA.ViewModel.IO.RecorderViewModel(this),
                         rehearseMode = new LedSwitchAssignerControlViewModel(), recorderNumber = new RealAsIntAssignerControlViewModel() });

      recorderNumber.RealAsIntValueChanged += OnRecorderNumberChanged;
      // Pushes the current value once, since the handler only reacts to later changes.
      Recorder.ConnectBitmap(recorderNumber.RealAsIntValue);

      rehearseMode.BoolLedStateChanged += OnRehearseModeChanged;
      // The initial state goes through EditSelection, while later changes go to
      // Recorder.Rehearse.Display in OnRehearseModeChanged.
      Recorder.EditSelection(rehearseMode.BoolLedState);

      nameViewModel.Display(name);
    }

    #region Public properties

    /// <summary>
    /// The inner RecorderViewModel
    /// </summary>
    public PRIRORA.ViewModel.IO.RecorderViewModel Recorder
    {
      get { return recorder; }
      private set { recorder = value; }
    }
    private PRIRORA.ViewModel.IO.RecorderViewModel recorder;

    PRIRORA.ViewModel.IO.NameViewModel PRIRORA.ViewModel.IO.IHostsRecorder.Name
    {
      get { return nameViewModel; }
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Sets the rehearse mode state of the IO object
    /// </summary>
    void PRIRORA.ViewModel.IO.IHostsRecorder.RequestSetRehearseModeState(bool prm)
    {
      // The requested state in prm selects whether the switch is sent on or off.
      if (prm)
        rehearseMode.ActualOnCommand.Execute(null);
      else
        rehearseMode.SendOff();
    }
    void PRIRORA.ViewModel.IO.IHostsRecorder.RequestSetRecorderNumber(int prm)
    {
      recorderNumber.RequestSetValue(prm);
    }
    #endregion

    #region Events

    /// <summary>
    /// Called when the recorder assignment number changes
    /// </summary>
    /// <param name="sender">Object that fired event</param>
    /// <param name="args">Event arguments</param>
    private void OnRecorderNumberChanged(object sender, EventArgs args) // Called on another thread
    {
      RealAsIntAssignerControlViewModel sysState = sender as RealAsIntAssignerControlViewModel;
      // sender must be the recorderNumber control, otherwise the cast yields null and this throws.
      // This runs on the raising thread, not through UpdateUI.
      Recorder.ConnectBitmap(sysState.RealAsIntValue);
    }

    /// <summary>
    /// Called when the rehearse state changes
    /// </summary>
    /// <param name="sender">Object that fired event</param>
    /// <param name="args">Event arguments</param>
    private void OnRehearseModeChanged(object sender, EventArgs args) // Called on another thread
    {
      LedSwitchAssignerControlViewModel sysState = sender as LedSwitchAssignerControlViewModel;
      // sender must be the rehearseMode control for the cast to succeed. It is also not marshalled
      // to the UI thread.
      Recorder.Rehearse.Display(sysState.BoolLedState);
    }
    #endregion

    #region ILoadsWithinAssignerSpace

    /// <summary>
    /// Load object in assigner space
    /// </summary>
    public void LoadInScope(PRIRORA.UIFramework.Assigner.AssignerScope assignerScope)
    {
      Dictionary<AssignerControlViewModel, string> loadParams = new Dictionary<AssignerControlViewModel, string>();
      loadParams.Add(rehearseMode, "RehearseModeState");
      loadParams.Add(recorderNumber, "RecorderNumber");

      foreach (KeyValuePair<AssignerControlViewModel, string> loadParam in loadParams)
        loadParam.Key.ConfigureAndLoadAssignerControl(assignerScope, loadParam.Value);
    }
    #endregion

    #region Overrides

    /// <summary>
    /// Represent the viewmodel as a string
    /// </summary>
    /// <returns>String representation of the viewmodel</returns>
    public override string ToString()
    {
      // After Dispose clears nameViewModel, this falls back to the base representation.
      return nameViewModel == null ? base.ToString() : nameViewModel + " Recorder host";
    }

    protected override void Dispose(bool disposing)
    {
      try
      {
        // Only the references are cleared here. The event handlers attached in the constructor are
        // not removed, and the children are left to the base Dispose.
        if (disposing)
        {
          nameViewModel = null;
          rehearseMode = null;
          recorderNumber = null;
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }
    #endregion

    #region Private fields

    /// <summary>
    /// Name of the IO object
    /// </summary>
    private PRIRORA.ViewModel.IO.NameViewModel nameViewModel;

    /// <summary>
    /// Control for the rehearse mode state
    /// </summary>
    private LedSwitchAssignerControlViewModel rehearseMode;

    /// <summary>
    /// Control for the recorder number
    /// </summary>
    private RealAsIntAssignerControlViewModel recorderNumber;
    #endregion
  }
}
