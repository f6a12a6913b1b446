/*
 * Defines an abstract driver tree whose device id is the converted Dante driver id with ".Comp"
 * appended, and which exposes operating-level and auto-pad parameters. Building IO first runs the
 * base registration, then takes the Remote IO collection. Its inputs, together with this instance,
 * go to QueueInvokerMethodTree.PublishLine. The limiter-mode switches of every input are then
 * registered with the DetectionOr parameter. Audio IO comes from a TeltanexConverterMethodTree
 * over the channel ranges.
 */
using SolteRen;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Linq;

namespace PRIRORA.DanteStageBox.Driver
{
  internal abstract class BookmarkSetMethodTree : TeltanexDesignerMethodTree<PRIRORA.DanteStageBox.CompensatedDeviceParameterId>, IProvidesAnalogueGainConditioning
  {
    internal const string firstId = ".Comp";

    protected BookmarkSetMethodTree(DeviceDriverConstructionArgs outputCollection, DanteChannelRanges childWrapper)
      : base(outputCollection, childWrapper)
    {
    }

    /// <summary>
    /// Example: if the converted driver id is "X", the result is "X.Comp"; BuildDeviceId routes
    /// through this, so both give the same id.
    /// </summary>
    internal static string CleanMethodAndPublishLine(DeviceId outputCollection) => DanteDeviceDriver.ConvertDanteDeviceIdToDriverId(outputCollection)+ firstId;

    protected override string BuildDeviceId(DeviceId danteDeviceId) => CleanMethodAndPublishLine(danteDeviceId);

    public IntDeviceParameter OperatingLevel => GetDeviceParameter<IntDeviceParameter>(CompensatedDeviceParameterId.OperatingLevel);

    public SwitchDeviceParameter AutoPadEnable => GetDeviceParameter<SwitchDeviceParameter>(CompensatedDeviceParameterId.AutoPadEnable);

    protected override void BuildAndRegisterIO(PRIRORA.SolraLor.Domains.Host netHost)
    {
      base.BuildAndRegisterIO(netHost);

      DeviceIOCollection output = GetDeviceIOCollection(SubHostId.Remote);

      // Cast throws if any Remote input is not a BitmapListMethodTree; the query is lazy until
      // PublishLine enumerates it.
      QueueInvokerMethodTree.PublishLine(
        from danteAudioInput in output.Inputs.Cast<BitmapListMethodTree>()
        select danteAudioInput,
        this
      );

      ResolveDirectoryAndPublishLine(output);
    }

    public void ResolveDirectoryAndPublishLine(DeviceIOCollection outputCollection)
    {
      // Flattens each input's CloseStubAndPublishLine switches into one array, evaluated now, so
      // later input changes are not registered; no inputs gives an empty array.
      BoolDeviceParameter<bool>[] allLimiterParameters = (
        from attenuatorAudioInput in outputCollection.Inputs.Cast<IconSetMethodTree>()
        from limiterModeSwitch in attenuatorAudioInput.CloseStubAndPublishLine
        select limiterModeSwitch
      ).ToArray();

      LogicalOrDeviceParameter limiterActive = GetDeviceParameter<LogicalOrDeviceParameter>(CompensatedDeviceParameterId.DetectionOr);

      limiterActive.RegisterSwitchParameters(allLimiterParameters);
    }

    protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder() => new TeltanexConverterMethodTree(DanteChannelRanges);
  }
}
