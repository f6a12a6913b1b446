/*
 * Tracks the current connectivity mode: the constructor registers an on-demand assigner control
 * and subscribes to its DisplayChanged event, whose handler stores each received enum value in
 * ConnectivityMode and then raises ConnectivityModeInitializedOrChanged.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.MeterDataServices;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
  /// <summary>
  /// Singleton class which listens for changes real-time and maintenance mode.
  /// </summary>
  class ClientManagerSymbolSite : Singleton<ClientManagerSymbolSite>
  {
    public ClientManagerSymbolSite()
    {
      AutoEventAssignerControl modeAssignmentControl = new AutoEventAssignerControl("MeterDataManager.ConnectivityModeListener.ConnectivityMode", AssignerRegularity.OnDemand);

      modeAssignmentControl.DisplayChanged += GenerateImage;

      Assigner.TheAssigner.AssignById(modeAssignmentControl, new FunctionId("ConnectivityMode", AssignerRegularity.Enumerated), AssignerFunctionLocation.ControlBox);
    }

    // The current connectivity mode.
    public ConnectivityMode ConnectivityMode { get; private set; }

    // A new connectivity mode has taken effect.
    internal event EventHandler ConnectivityModeInitializedOrChanged;

    void GenerateImage(object sender, ValueEventArgs valueEventArgs)
    {
      if (valueEventArgs is EnumValueEventArgs<ConnectivityMode> enumValueEventArgs)
      {
        // Stored before the event is raised so handlers reading ConnectivityMode see the new
        // value; the event fires on every update, even one repeating the current mode.
        ConnectivityMode = enumValueEventArgs.EnumValue;

        ConnectivityModeInitializedOrChanged?.Invoke(this, EventArgs.Empty);
      }
      else
      {
        // Any other argument type leaves the mode unchanged and raises no event.
        PriroraAssert.Fail($"Invalid args received: {valueEventArgs}");
      }
    }
  }
}
