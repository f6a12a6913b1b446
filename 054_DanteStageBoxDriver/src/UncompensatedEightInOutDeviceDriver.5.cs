/*
 * Defines the driver for the 8-input, 8-output uncompensated Stagebox and its MEF-exported
 * factory. MEF builds the factory with its classification. CreateDriver calls the private
 * constructor, which hands StageBoxDeviceDriver a static channel-range table and then calls
 * FinishInit. This factory does not override the mapping from Dante device id to driver id.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.DanteStageBox.Driver.Models;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
  [StageBoxSpecification(8, 8, 4, 4), DeviceClassification("8 I/O Dante Stage Box", false), StageBoxDeviceContractsAttribute()]
  internal sealed class UncompensatedEightInOutDeviceDriver
    : StageBoxDeviceDriver
  {
    public const ushort NumAudioInputs = 8;
    /// <summary>
    /// The output count is tied to the input count, so changing NumAudioInputs changes the output
    /// count too.
    /// </summary>
    public const ushort NumAudioOutputs = NumAudioInputs;

    //---                Statics                   ---//

    private static readonly SeverityTraceSource TraceDriver = new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver");
    private static readonly SeverityTraceSource TraceInfo =
      new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver(info)", SourceLevels.Information);
    /// <summary>
    /// Shared by every instance and built from the two counts, so each range holds 8 with a second
    /// value of 0.
    /// </summary>
    private static readonly DanteChannelRanges m_danteChannelRanges = new DanteChannelRanges(new RangeSpecifier(NumAudioInputs, 0), new RangeSpecifier(NumAudioOutputs, 0));

    //---           Private Constructor            ---//
    private UncompensatedEightInOutDeviceDriver(DeviceDriverConstructionArgs constructionArgs)
      : base(constructionArgs, m_danteChannelRanges)
    {
      PriroraAssert.Assert(constructionArgs != null);
      // Runs after the base constructor has taken the construction arguments and channel ranges.
      FinishInit();
    }

    /// <summary>
    /// Each model returns its own static trace sources, so log output is named for that model.
    /// </summary>
    public override SeverityTraceSource Trace
    {
      get { return TraceDriver; }
    }

    public override SeverityTraceSource InfoTrace
    {
      get { return TraceInfo; }
    }

    /// <summary>
    /// The factory object for UncompensatedEightInOutDevceDrivers.
    ///  Should only be instantiated by MEF
    /// </summary>
    [Export(typeof(DeviceDriverFactory))]
    internal sealed class Factory
      : StageBoxDriverFactory<UncompensatedEightInOutDeviceDriver>
    {
      ///<summary>
      /// Used when creating this object with MEF
      ///</summary>
      [ImportingConstructor]
      public Factory(UncompensatedEightInOutClassification classification) : base(classification) { }

      protected override DeviceDriverBase CreateDriver(DeviceDriverConstructionArgs constructionArgs)
      {
        return new UncompensatedEightInOutDeviceDriver(constructionArgs);
      }
    }
  }
}
