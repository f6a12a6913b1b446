using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.UIFramework;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Channel;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.AssignerLib;

namespace PRIRORA.ViewModel.Channel
{
  /// <summary>
  /// View-model for the Insert/Delete screen, Points tab
  /// </summary>
  public class InsertRoutePointSelections : PRIRORA.UIFramework.Assigner.ILoadsWithinAssignerSpace
  {
    /// <summary>
    /// Initialises a new instance of the InsertRoutePointSelections class
    /// </summary>
    public InsertRoutePointSelections()
    {

      SendSelected = new LedAssignerControlViewModel();
      ReturnSelected = new LedAssignerControlViewModel();

    }

    /// <summary>
    /// The viewmodel for a button control that is used to send the selected points (stops) on the screen to the points buffer
    /// </summary>
    /// <remarks>Does not remove the points from their original locations</remarks>
    public LedAssignerControlViewModel SendSelected { get; private set; }

    /// <summary>
    /// The viewmodel for a button control that is used to return any selected points in the points buffer to their original places
    /// </summary>
    public LedAssignerControlViewModel ReturnSelected { get; private set; }

    /// <summary>
    /// Load object in assigner space
    /// </summary>
    public void LoadInScope(AssignerScope assignerScope)
    {
      // A second load is refused so the controls are not loaded twice. If the first load failed,
      // hasBeenLoaded stays false and another attempt is allowed.
      if (hasBeenLoaded)
        throw new InvalidOperationException("VM has already been loaded");

      try
      {
        // Each key is a button view-model and its value is the control name loaded within the
        // given scope.
        Dictionary<AssignerControlViewModel, string> loadParams = new Dictionary<AssignerControlViewModel, string>();
        loadParams.Add(SendSelected, "SendSelected");
        loadParams.Add(ReturnSelected, "ReturnSelected");

        foreach (KeyValuePair<AssignerControlViewModel, string> kvp in loadParams)
          kvp.Key.ConfigureAndLoadAssignerControl(assignerScope, kvp.Value);

        // This is reached only when both controls loaded. Any exception leaves the object unloaded
        // and is passed on to the caller.
        hasBeenLoaded = true;
      }
      catch(Exception)
      {
        throw;
      }
    }

    #region Private properties

    /// <summary>
    /// True once LoadInScope has been called
    /// </summary>
    private bool hasBeenLoaded = false;
    #endregion
  }
}
