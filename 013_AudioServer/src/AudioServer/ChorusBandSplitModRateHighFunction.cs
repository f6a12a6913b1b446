using System;
using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
  /// <summary>
  /// Represents the Mod Rate High function
  /// </summary>
  class ChorusBandSplitModRateHighFunction : RealGenericFunction
  {
    /// <summary>
    /// The parent block is kept so that UpdateHardware can ask it to write this band's rate to the
    /// DSP.
    /// </summary>
    private XmlFileStack m_Parent;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="functionName">The function name passed to XML</param>
    /// <param name="deviceId">The device id as the function name needs to be unique per device</param>
    /// <param name="channelType">Typically front/back/middle etc. used by the database drivers</param>
    /// <param name="instanceNumber">In the case where there is more than one hardware instance</param>
    /// <param name="parent">Pass in the parent block</param>
    /// <param name="colourEnabled">The colour to use when this button is set</param>
    public ChorusBandSplitModRateHighFunction(string functionName, int deviceId, AssignerRegularity channelType, int instanceNumber, XmlFileStack parent, double colourEnabled = 1.0)
      :  base(new RealValueEventArgs(0.7), 0.01, 10.0, Double.NaN, Double.NaN, false /*No discrete*/)
    {
      m_Parent = parent;

      SetFunctions(new KnobGenericAssignerFunction(functionName, channelType, deviceId, instanceNumber,
      /*Display as*/ DisplayAs.DisplayAsReal,
      /*Display as show (chars)*/ StandardLegends.ModRateHighLegends,
      /*This function*/this,
      /*Use title suffix*/ false,
      /*Scale type*/ScaleType.Linear,
      /*Minimum*/Double.NaN,
      /*Maximum*/Double.NaN,
      /*Colour override*/colourEnabled),
      /*generic storage*/new FactorRealSnapshotStorageGenericStorage(this, m_Parent.AutoSection),
      /*generic grouping*/new FactorRelativeMasterSlaveGenericGrouping(this));
    }

    /// <summary>
    /// The value reaches the DSP unscaled, through the parent's handler for the band index.
    /// </summary>
    protected override void UpdateHardware()
    {
      XmlFileStack.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
        "ChorusBandSplitModRateHighFunction: Update Hardware called with value {0}",
        CurrentRealValue);

      // Index 2 is the High band in the parent's switch. Changing it would make this knob drive
      // another band's LFO rate.
      m_Parent.AttachToolbox(2);
    }
  }
}
