/*
 * Defines the driver for the uncompensated 16-input Stagebox and its MEF-exported factory. MEF
 * builds the factory with its classification, and the factory creates drivers through the private
 * constructor. That constructor passes a static channel-range table to StageBoxDeviceDriver and
 * then calls FinishInit. This factory leaves the mapping from Dante device id to driver id to its
 * base class.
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
  [StageBoxSpecification(16, 0, 4, 4), DeviceClassification("16 In Dante Stage Box", false), StageBoxDeviceContractsAttribute()]
  internal sealed class UncompensatedSixteenInDeviceDriver
    : StageBoxDeviceDriver
  {
    public const ushort NumAudioInputs = 16;

    //---                Statics                   ---//

    private static readonly SeverityTraceSource TraceDriver = new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver");
    private static readonly SeverityTraceSource TraceInfo =
      new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver(info)", SourceLevels.Information);
    /// <summary>
    /// Shared by every instance. The first range holds 16 with a second value of 0, and the second
    /// range is all zeros. By contrast, the compensated 16-input driver's first range carries 16 in
    /// both places.
    /// </summary>
    private static readonly DanteChannelRanges m_danteChannelRanges = new DanteChannelRanges(new RangeSpecifier(NumAudioInputs, 0), new RangeSpecifier(0, 0));

    //---           Private Constructor            ---//
    private UncompensatedSixteenInDeviceDriver(DeviceDriverConstructionArgs constructionArgs)
      : base(constructionArgs, m_danteChannelRanges)
    {
      PriroraAssert.Assert(constructionArgs != null);
      // FinishInit runs last, once the base constructor has taken the arguments and channel
      // ranges.
      FinishInit();
    }

    public override SeverityTraceSource Trace
    {
      get { return TraceDriver; }
    }

    public override SeverityTraceSource InfoTrace
    {
      get { return TraceInfo; }
    }

    /// <summary>
    /// The factory object for UncompensatedSixteenInDeviceDrivers.
    ///  Should only be instantiated by MEF
    /// </summary>
    [Export(typeof(DeviceDriverFactory))]
    internal sealed class Factory
      : StageBoxDriverFactory<UncompensatedSixteenInDeviceDriver>
    {
      ///<summary>
      /// Used when creating this object with MEF
      ///</summary>
      [ImportingConstructor]
      private Factory(UncompensatedSixteenInClassification classification) : base(classification) { }

      /// <summary>
      /// Returns a new driver on each call, and the factory keeps no state for each device.
      /// </summary>
      protected override DeviceDriverBase CreateDriver(DeviceDriverConstructionArgs constructionArgs)
      {
        return new UncompensatedSixteenInDeviceDriver(constructionArgs);
      }
    }
  }
}
