/*
 * Exposes an on/off switch setting for a parent ResourceStream. It starts off, keeps its value in
 * snapshots of the parent's AutoSection, and follows its master through the grouping. Each
 * hardware update logs the value and then calls the parent's CloneXmlFile.
 */
using System;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
  class PartitionHelper : BoolGenericFunction
  {
    private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
    private static readonly String[] legends =
	  {
		  "Bass",
		  "Bass Mode"
	  };

    /// <summary>
    /// Static fields are initialized before any instance constructor runs, so the base call below
    /// receives the False default.
    /// </summary>
    private static readonly BoolValueEventArgs initialValue = defaultValue;

    private readonly ResourceStream m_Parent;

    public PartitionHelper(string functionName, int deviceId, AssignerRegularity channelType, int instanceNumber, ResourceStream parent)
      : base(initialValue, false)
    {
      SetFunctions(new SwitchGenericAssignerFunction(functionName, channelType, deviceId, instanceNumber, legends, this),
      new SnapshotStorageGenericStorage(this, (parent).AutoSection),
      new LinkToMasterSlaveGenericGrouping(this));
      m_Parent = parent;
    }

    protected override void UpdateHardware()
    {
      ResourceStream.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
        "ChorusGuitarBassModeFunction: Update Hardware called with value {0}",
        CurrentBoolValue);
      // The switch value is not passed along; the parent has to read it from this setting.
      m_Parent.CloneXmlFile();
    }
  }
}
