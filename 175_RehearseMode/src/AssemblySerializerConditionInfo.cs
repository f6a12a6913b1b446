/*
 * Publishes the recorder numbers still free for selection: every valid number except those already
 * held by recorders in XmlFileManagerConditionInfo.NavigateLine. The list is recomputed and sent
 * to displays at construction, and again whenever the recorder set (windowHeader) or the valid
 * numbers change. Values sent as input are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.RehearseMode.RemoteClientSupport;

namespace RehearseMode
{
  internal sealed class AssemblySerializerConditionInfo : AssignerFunction
  {
    private readonly ValidRecorderNumbersAssignerFunction validRecorderNumbers;

    public AssemblySerializerConditionInfo(ValidRecorderNumbersAssignerFunction validNumbers)
      : base
        ("AvailableRecorderNumbers", AssignerRegularity.RehearseBin, 0, 0, DisplayAs.RehearseBin,
          null)
    {
      validRecorderNumbers = validNumbers;

      XmlFileManagerConditionInfo.windowHeader += OnRecordersChanged;
      validNumbers.NumbersChanged += OnNumbersChanged;

      // Runs once here so displays receive a list before any change event fires.
      UpdateAvailableNumbers();
    }

    private void OnRecordersChanged(Object sender, EventArgs e)
    {
      UpdateAvailableNumbers();
    }

    private void OnNumbersChanged(Object sender, IntListValueEventArgs e)
    {
      UpdateAvailableNumbers();
    }

    private void UpdateAvailableNumbers()
    {
      IEnumerable<int> allNumbers = validRecorderNumbers.Numbers;
      IEnumerable<Int32> offAirs = from recorder in XmlFileManagerConditionInfo.NavigateLine select recorder.RecorderNumber;

      //Remove OffAir Recorders from the available Recorders list
      List<Int32> onAir = allNumbers.Except(offAirs).ToList();

      // Except also drops duplicates and keeps first-seen order, so valid {1,2,3,2} with recorder
      // 2 in use sends {1,3}.
      this.SendToDisplays(new IntListValueEventArgs(onAir));
    }

    protected override void Input(ValueEventArgs e)
    {
      // Do nothing
    }
  }
}
