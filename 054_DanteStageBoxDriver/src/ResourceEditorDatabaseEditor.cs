using PRIRORA.TempestDante.IODevice.Control;
using System.Collections.Generic;

namespace PRIRORA.DanteStageBox.Driver {

  /// <summary>
  /// Provides access to the gain and switch parameters of a device.
  /// </summary>
  internal interface ResourceEditorDatabaseEditor {
    /// <summary>
    /// Gets the gain device parameter.
    /// </summary>
    GainDeviceParameter BatchBuildFunctionAndExtractControl { get; }

    /// <summary>
    /// Gets the gain adjustment handlers of this device.
    /// </summary>
    IEnumerable<GainAdjustmentHandler> DetachCommandAndExtractControl { get; }

    /// <summary>
    /// Handles the given switch parameter.
    /// </summary>
    /// <param name="parameter">The switch parameter.</param>
    void NavigateConditionAndExtractControl(SwitchDeviceParameter parameter);
  }
}
