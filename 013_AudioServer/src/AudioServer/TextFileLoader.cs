/*
 * Exposes a real-valued knob for a parent ResourceStream. It ranges from 0 to 100, shows as a
 * percent and starts at 30. Snapshot storage and master/slave grouping both work on offsets from
 * the value. Each hardware update logs the value and then calls the parent's InsertAction.
 */
using System;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
  class TextFileLoader : RealGenericFunction
  {
    private ResourceStream m_Parent;

    public TextFileLoader(string functionName, int deviceId, AssignerRegularity channelType, int instanceNumber, ResourceStream parent)
      : base(initialValue, 0.0, 100.0, Double.NaN, Double.NaN, false /*No discrete*/)
    {
      m_Parent = parent;
      SetFunctions(new KnobGenericAssignerFunction(functionName, channelType, deviceId, instanceNumber,
      /*Display as*/DisplayAs.DisplayAsPercent,
      /*Display as show (chars)*/StandardLegends.ModDepthLegends,
      /*This function*/this),
      /*generic storage*/new OffsetRealSnapshotStorageGenericStorage(this, (parent).AutoSection),
      /*generic grouping*/new OffsetRelativeMasterSlaveGenericGrouping(this));
    }

    /// <summary>
    /// Declared below the constructor, but static initialization runs before any instance is built,
    /// so the base call still sees 30.0.
    /// </summary>
    private static readonly RealValueEventArgs initialValue = new RealValueEventArgs(30.0);

    protected override void UpdateHardware()
    {
      ResourceStream.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
        "ChorusGuitarModDepthFunction: Update Hardware called with value {0}",
        CurrentRealValue);

      m_Parent.InsertAction();
    }
  }
}
