/*
 * Keeps one bay's selected-layer-bank control assigned to a LayerBankSetting function chosen from
 * the application network mode and connection index. App-mode changes and TestEmulator calls each
 * store their input in fields, then call UpdateAssignment, which rebuilds the function id from
 * mode, connection index and tile bay and assigns it to the control on Core1.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
  internal class StoreAttributeDatabaseEditor
  {
    private static readonly SeverityTraceSource Log =
     new SeverityTraceSource("LayerBankFunctionSwapper", SourceLevels.Information);

    private readonly int bayRegular;

    private readonly ControlId selectedLayerBankControl;

    private AppNetworkMode appMode;

    private int functionIndex;

    /// <summary>
    /// Bay whose LayerBankSetting function is used; starts equal to bayRegular and changes only
    /// through TestEmulator.
    /// </summary>
    private int tileRegular;

    /// <summary>
    /// Null until mode data supplies one; UpdateAssignment then falls back to 1.
    /// </summary>
    private int? connectionIndex;

    public StoreAttributeDatabaseEditor(int bayRegular)
    {
      this.bayRegular = bayRegular;
      this.tileRegular = bayRegular;
      this.selectedLayerBankControl = new ControlId("SelectedLayerBankCtrl", AssignerRegularity.PerBay, this.bayRegular, 0);

      AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ValueChanged += this.OnAppModeChanged;
      // Called once directly so the current mode applies without waiting for the first change
      // event.
      this.OnAppModeChanged(this, EventArgs.Empty);
    }

    private void OnAppModeChanged(object sender, EventArgs e)
    {
      AppNetworkModeValueEventArgs modeData = AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue;

      if (modeData != null)
      {
        this.connectionIndex = modeData.ConnectionIndex;
        this.appMode = modeData.Mode;

        // functionIndex logged here still holds the value from the previous UpdateAssignment,
        // which runs below.
        Log.TraceEvent(
          TraceEventType.Information,
          0,
          "Set AppMode to {0} for bay {1}. Server function index is {2}",
          modeData.Mode,
          this.bayRegular,
          this.functionIndex);

        this.UpdateAssignment();
      }
    }

    public void TestEmulator(int tileId)
    {
      var tileBayRegular = ConsoleHardwareConfigStore.GetBayRegularFromTileId(tileId);

      // If the tile maps to no bay, tileRegular and the current assignment stay unchanged.
      if (!tileBayRegular.HasValue)
      {
        Log.TraceEvent(
          TraceEventType.Error, 
          0, 
          "LayerBankFunctionSwapper: Cannot create for tile with ID 0x{0:x4} as cannot find bay regular!", 
          tileId);

        return;
      }

      Log.TraceEvent(
        TraceEventType.Verbose, 
        0, 
        string.Format("UpdateTileId bay {0} is assigning {1}", this.bayRegular, tileBayRegular.Value));

      this.tileRegular = tileBayRegular.Value;

      this.UpdateAssignment();
    }

    private void UpdateAssignment()
    {
      // Recomputed from connectionIndex each time so the Remote offset never accumulates; e.g.
      // index 3 gives 3 locally and 1003 remotely, null gives 1 or 1001.
      this.functionIndex = this.connectionIndex ?? 1;

      if (this.appMode == AppNetworkMode.Local)
      {
        this.AssignLayerBankSetting(new FunctionId("LayerBankSetting", AssignerRegularity.PerBay, this.tileRegular, this.functionIndex));
      }
      else if (this.appMode == AppNetworkMode.Remote)
      {
        this.functionIndex += 1000;
        this.AssignLayerBankSetting(new FunctionId("LayerBankSetting", AssignerRegularity.PerBay, this.tileRegular, this.functionIndex));
      }
      else
      {
        // Any other mode clears the control by assigning the assigner's NoFunction.
        Assigner.TheAssigner.AssignById(
          this.selectedLayerBankControl,
          AssignerControlLocation.Core1,
          Assigner.TheAssigner.NoFunction.Id,
          AssignerFunctionLocation.Here);
      }
    }

    private void AssignLayerBankSetting(FunctionId function)
    {
      Log.TraceEvent(
          TraceEventType.Verbose, 
          0, 
          string.Format(
            "Assigning LayerBankSetting regular {0}, to {1} regular {2}", 
            function.Regular,
            this.selectedLayerBankControl.Name,
            this.bayRegular));

      Assigner.TheAssigner.AssignById(
        this.selectedLayerBankControl,
        AssignerControlLocation.Core1,
        function,
        AssignerFunctionLocation.Here);
    }
  }
}
