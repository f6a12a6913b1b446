/*
 * Defines the driver for the compensated 16-input Stagebox and the MEF-exported factory that
 * builds it. MEF creates the factory with its classification. The factory turns construction
 * arguments into a driver through the private constructor, which passes a shared static
 * channel-range table to the compensated base class and then calls FinishInit. Unlike the
 * uncompensated models here, this factory also maps a Dante device id to the driver id through
 * FormatDeviceTypeName.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen;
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
  [StageBoxSpecification(16, 0, 0, 0), DeviceClassification("16 In Dante Stage Box (Compensated)", false), StageBoxDeviceContractsAttribute()]
  internal sealed class CompensatedSixteenInDeviceDriver
    : CompensatedStageBoxDeviceDriver
  {
    public const ushort NumAudioInputs = 16;

    //---                Statics                   ---//

    private static readonly SeverityTraceSource TraceDriver = new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver");
    private static readonly SeverityTraceSource TraceInfo =
      new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver(info)", SourceLevels.Information);
    /// <summary>
    /// Built once and shared by every instance. Unlike in the uncompensated 16-input driver, its
    /// first range passes 16 rather than 0 as the second value.
    /// </summary>
    private static readonly DanteChannelRanges m_danteChannelRanges = new DanteChannelRanges(new RangeSpecifier(NumAudioInputs, 16), new RangeSpecifier(0, 0));

    //---           Private Constructor            ---//
    private CompensatedSixteenInDeviceDriver(DeviceDriverConstructionArgs constructionArgs)
      : base(constructionArgs, m_danteChannelRanges)
    {
      PriroraAssert.Assert(constructionArgs != null);
      // FinishInit is called last, after the base constructor has run with the same arguments. The
      // assert above therefore checks the arguments only after the base has already used them.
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
    /// The factory object for CompensatedSixteenInDevceDrivers.
    ///  Should only be instantiated by MEF
    /// </summary>
    [Export(typeof(DeviceDriverFactory))]
    internal sealed class Factory
      : StageBoxDriverFactory<CompensatedSixteenInDeviceDriver>
    {
      ///<summary>
      /// Used when creating this object with MEF
      ///</summary>
      [ImportingConstructor]
      private Factory(CompensatedSixteenInClassification classification) : base(classification) { }

      protected override DeviceDriverBase CreateDriver(DeviceDriverConstructionArgs constructionArgs)
      {
        return new CompensatedSixteenInDeviceDriver(constructionArgs);
      }

      public override string ConvertDanteDeviceIdToDriverDeviceId(DeviceId danteDeviceId)
      {
        return FormatDeviceTypeName(danteDeviceId);
      }
    }
  }
}
