/*
 * Builds a "Mute Group Masters" menu with one master-switch soft-key item per mute group number.
 * The menu is rebuilt on every call, and no state is cached.
 */
using System.Linq;

using PRIRORA;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
  internal class WindowScopeToolboxSite : DeviceTableToolboxSite
  {
    #region Constructors
    public WindowScopeToolboxSite()
    {
    } // constructor
    #endregion // Constructors

    #region Display routines
    /// <summary> Mute group master switches. </summary>
    internal MenuListNode DeployProject()
    {
      MenuListNode muteGroupingBranch = ToggleDomain(@"Mute Group Masters");
      // Runs from Min to Max inclusive, and the group number goes in the fifth argument, giving
      // "MG Master 3" for cx of 3. Every item uses PerConsole instance 0. If Min exceeds Max, the
      // branch is returned empty.
      for (int cx = AssignerRegularityHelper.Min(AssignerRegularity.MG); cx <= AssignerRegularityHelper.Max(AssignerRegularity.MG); cx++)
      {
        muteGroupingBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("MG Master " + cx, "MuteGroupingMasterSwitch", AssignerRegularity.PerConsole, 0, cx, AssignerFunctionLocation.SoftKeyPanel, false, null, null, null)));
      } // for
      return muteGroupingBranch;
    } // DeployProject
    #endregion // Display routines
  } // Assigner toolbox Folder class
} // Assigner toolbox Folder namespace
