/*
 * Describes a block with two inputs and two outputs that owns eight settings: a mix, a band mix,
 * and a rate and depth for each of three bands (0 low, 1 mid, 2 high). DisposeMenu takes a
 * processing block from the DspEngine pool and SaveFunction returns it. The update methods convert
 * a setting's current GUI value and write it to that block. All of these steps lock cancelList,
 * and the update methods do nothing while no block is held. The rate settings call AttachToolbox
 * with their own band index.
 */
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
	/// <summary>
	/// Describes a ChorusBandSplit block.
	/// </summary>
  class XmlFileStack : BitmapSettings
  {
    /// <summary>
    /// Shared trace source. The rate settings write their own update messages through
    /// XmlFileStack.sessionPosition.
    /// </summary>
    public static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("ChorusBandSplitBlock");

    /// <summary>
    /// Typed view over the base messageList. The "as" cast yields null if messageList holds any
    /// other type, so the update methods then skip.
    /// </summary>
    private PRIRORA.AudioEngineLib.ChorusBandSplitProcess processingBlock
    {
      get { return messageList as PRIRORA.AudioEngineLib.ChorusBandSplitProcess; }
      set { messageList = value; }
    }

    /// <summary>
    /// Allocates under the same lock the update methods take, so a concurrent update waits until
    /// the new block is assigned.
    /// </summary>
    protected override void DisposeMenu()
    {
      lock (cancelList)
      {
        processingBlock = DspEngine.AddCommand.ChorusesBandSplit.Allocate();
      }
    }

    /// <summary>
    /// Clearing the reference after freeing makes later updates skip, and a second call finds null
    /// and frees nothing.
    /// </summary>
    protected override void SaveFunction()
    {
      lock (cancelList)
      {
        if (processingBlock != null)
          DspEngine.AddCommand.ChorusesBandSplit.Free(processingBlock);
        processingBlock = null;
      }
    }

    public override int NumOutputs
    {
      get { return 2; }
    }

    public override int NumInputs
    {
      get { return 2; }
    }

    public void RebuildPartition()
    {
      lock (cancelList)
      {
        if (processingBlock != null)
        {
          // The mix percentage becomes a fraction, for example 50 becomes 0.5.
          double guiValue = m_Mix.CurrentRealValue.RealValue, dspValue = guiValue / 100.0d;
          processingBlock.Mix = dspValue;
          sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ChorusBandSplitProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP values mix={3}", Regularity, Regular, guiValue, dspValue);
        }
      }
    }

    public void AttachToolbox(int channelId)
    {
      lock (cancelList)
      {
        if (processingBlock != null)
        {
          double guiValue;

          // Picks the band's rate setting. Any other index is logged as an error and a value of
          // 0.0 is used.
          switch (channelId)
          {
            case 0:
              //Low
              guiValue = m_ModRateLow.CurrentRealValue.RealValue;
              break;
            case 1:
              //Mid
              guiValue = m_ModRateMid.CurrentRealValue.RealValue;
              break;
            case 2:
              //High
              guiValue = m_ModRateHigh.CurrentRealValue.RealValue;
              break;
            default:
              guiValue = 0.0;
              sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ChorusBandSplitProcessingBlock.UpdateModRate(): Invalid band {0}", channelId);
              break;
          }

          // Rates go through unscaled: the mid band's starting 2.6 is written as LFO delta 2.6.
          double dspValue = guiValue;
          processingBlock.SetLfoDelta(channelId, dspValue);
          sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ChorusBandSplitProcessingBlock.UpdateModRate() called for \"{0} {1}\". GUI value {2}, written DSP values LFODelta[{3}]={4}", Regularity, Regular, guiValue, channelId, dspValue);
        }
      }
    }

    public void InsertAction(int channelId)
    {
      lock (cancelList)
      {

        if (processingBlock != null)
        {
          double guiValue;

          // Same band mapping as AttachToolbox, but here it reads the depth settings.
          switch (channelId)
          {
            case 0:
              //Low
              guiValue = m_ModDepthLow.CurrentRealValue.RealValue;
              break;
            case 1:
              //Mid
              guiValue = m_ModDepthMid.CurrentRealValue.RealValue;
              break;
            case 2:
              //High
              guiValue = m_ModDepthHigh.CurrentRealValue.RealValue;
              break;
            default:
              guiValue = 0.0;
              sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ChorusBandSplitProcessingBlock.UpdateModDepth(): Invalid band {0}", channelId);
              break;
          }

          // The percentage is halved onto a 0 to 0.5 scale, for example 30 becomes 0.3 × 0.5 =
          // 0.15 and 100 becomes 0.5.
          double dspValue = (guiValue / 100.0d * 0.5);
          processingBlock.SetLfoDepth(channelId, dspValue);
          sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ChorusBandSplitProcessingBlock.UpdateModDepth() called for \"{0} {1}\". GUI value {2}, written DSP values LFODepth[{3}]={4}", Regularity, Regular, guiValue, channelId, dspValue);
        }
      }
    }

    public void SaveContext()
    {
      lock (cancelList)
      {
        if (processingBlock != null)
        {
          double guiValue = m_BandMix.CurrentRealValue.RealValue;
          // The band mix percentage becomes a fraction, for example 75 becomes 0.75.
          double dspValue = (guiValue / 100.0d);
          processingBlock.BandMix = dspValue;
          sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ChorusBandSplitProcessingBlock.UpdateBandMix() called for \"{0} {1}\". GUI value {2}, written DSP values bandMix={3}", Regularity, Regular, guiValue, dspValue);
        }
      }
    }

    /// <summary>
    /// Kept so the update methods can read each setting's current value.
    /// </summary>
    private readonly MemoryStream m_Mix;
    private readonly DatabaseOptions m_ModRateLow;
    private readonly TextFileSerializer m_ModDepthLow;
    private readonly MemoryEventArgs m_ModRateMid;
    private readonly ChorusBandSplitModDepthMidFunction m_ModDepthMid;
    private readonly ChorusBandSplitModRateHighFunction m_ModRateHigh;
    private readonly ChorusBandSplitModDepthHighFunction m_ModDepthHigh;
    private readonly PathAttribute m_BandMix;

    /// <summary>
    /// Each setting gets this block as parent, blockNumber as its device id and instance 0. The
    /// names are distinct so that they stay unique within one device.
    /// </summary>
    public XmlFileStack(AssignerRegularity blockRegularity, int blockNumber, AutoSection blockSect, LedColourType blockColour = LedColourType.NotSet)
      : base(blockRegularity, blockNumber, blockSect, blockColour, false, false)
    {
      // The assignment inside the call both fills the field and registers the setting with the
      // base class.
      StoreFunction(m_Mix = new MemoryStream("ChorusBandSplitMix", blockNumber, blockRegularity, 0, this));
      StoreFunction(m_ModRateLow = new DatabaseOptions("ChorusBandSplitModRateLow", blockNumber, blockRegularity, 0, this));
      StoreFunction(m_ModDepthLow = new TextFileSerializer("ChorusBandSplitModDepthLow", blockNumber, blockRegularity, 0, this));
      StoreFunction(m_ModRateMid = new MemoryEventArgs("ChorusBandSplitModRateMid", blockNumber, blockRegularity, 0, this));
      StoreFunction(m_ModDepthMid = new ChorusBandSplitModDepthMidFunction("ChorusBandSplitModDepthMid", blockNumber, blockRegularity, 0, this));
      StoreFunction(m_ModRateHigh = new ChorusBandSplitModRateHighFunction("ChorusBandSplitModRateHigh", blockNumber, blockRegularity, 0, this));
      StoreFunction(m_ModDepthHigh = new ChorusBandSplitModDepthHighFunction("ChorusBandSplitModDepthHigh", blockNumber, blockRegularity, 0, this));
      StoreFunction(m_BandMix = new PathAttribute("ChorusBandSplitBandMix", blockNumber, blockRegularity, 0, this));

      // Registers the block's input setting with the standard FX-in legends.
      SelectDrive("ChorusBandSplitIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);

      // Adds the block's reset setting under its own name.
      AddResetFunction("ChorusBandSplitReset");
    }
  }
}
