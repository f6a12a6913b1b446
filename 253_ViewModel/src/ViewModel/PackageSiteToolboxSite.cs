/*
 * Builds a "Path Live" menu tree that offers, for each of three assigner classes and each of its
 * instances, a "Tx Mode" branch holding Rehearsal and On Air soft-key functions. CloneContext
 * pairs each regularity with a display title, walks every instance returned for it, and hangs one
 * titled node per instance under the root. A fresh tree is built on every call, and no state is
 * kept between calls.
 */
using System.Collections.Generic;

using PRIRORA;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
  internal sealed class PackageSiteToolboxSite : DeviceTableToolboxSite
  {
    #region Constructors
    public PackageSiteToolboxSite()
    {
    } // constructor
    #endregion // Constructors

    #region Routing Module
    internal MenuListNode CloneContext()
    {
      MenuListNode PRBranch = ToggleDomain(@"Path Live");

      // Each entry pairs an assigner regularity with the title prefix used for its instance nodes.
      System.Collections.Generic.Dictionary<PRIRORA.NetworkTypes.AssignerRegularity, string> kvp = new System.Collections.Generic.Dictionary<PRIRORA.NetworkTypes.AssignerRegularity, string>();
      kvp.Add(PRIRORA.NetworkTypes.AssignerRegularity.PerConsole, @"Path Live Global");
      kvp.Add(PRIRORA.NetworkTypes.AssignerRegularity.PerStudioMonitor, @"Studio");
      kvp.Add(PRIRORA.NetworkTypes.AssignerRegularity.MainMonitor, @"Control Monitor");

      foreach (System.Collections.Generic.KeyValuePair<PRIRORA.NetworkTypes.AssignerRegularity, string> me in kvp)
      {
        PRIRORA.NetworkTypes.AssignerRegularity assignerRegularity = me.Key;
        string classTitle = me.Value;
        foreach (int cx in PRIRORA.NetworkTypes.AssignerRegularityHelper.AllRegulars(assignerRegularity))
        {
          // The instance number is appended only when the class has more than one instance. For cx
          // of 2 in a multi-instance class the title is "Studio 2", while a single-instance class
          // keeps its bare title, such as "Control Monitor".
          string currTitle = classTitle + (PRIRORA.NetworkTypes.AssignerRegularityHelper.NumRegulars(assignerRegularity) > 1 ? @" " + cx : string.Empty);
          MenuListNode assignTarget = ToggleDomain(currTitle);

          MenuListNode transmissionBranch = ToggleDomain(@"Tx Mode");
          // Both Tx Mode items share this header, e.g. "Studio 2: Tx Mode ", and the same
          // regularity and instance; they differ only in label and function name.
          string queryHeader = currTitle + @": Tx Mode ";
          SoftKeyFunctionMenuItem reh = new SoftKeyFunctionMenuItem("Rehearsal", "PressHold.TransmissionModeRehearsalOnOff", assignerRegularity, cx, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyPanel, false, queryHeader, null, null);
          transmissionBranch.AddChild(new FunctionMenuListNode(reh));
          SoftKeyFunctionMenuItem onair = new SoftKeyFunctionMenuItem("On Air", "PressHold.TransmissionModeOnAirOnOff", assignerRegularity, cx, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyPanel, false, queryHeader, null, null);
          transmissionBranch.AddChild(new FunctionMenuListNode(onair));
          assignTarget.AddChild(transmissionBranch);

          PRBranch.AddChild(assignTarget);
        } // for each assigner instance
      } // for each Class

      return PRBranch;
    } // CloneContext
    #endregion // Routing Module
  } // Activity toolbox Folder class
} // Activity toolbox Folder namespace
