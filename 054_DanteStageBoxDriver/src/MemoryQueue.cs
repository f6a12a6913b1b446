/*
 * Exported through MEF as a SnapshottableTypesProvider. All its content sits in the attribute
 * naming four parameter id types for snapshotting; the class body adds nothing to its base.
 */
namespace PRIRORA.DanteStageBox.Driver {
  using System.ComponentModel.Composition;
  using PRIRORA.IODevice.Snapshotting;
  using AnalogueInputParameterId = PRIRORA.DanteStageBox.AnalogueInputParameterId;
  using AnalogueOutputParameterId = PRIRORA.DanteStageBox.AnalogueOutputParameterId;
  using DeviceParameterId = PRIRORA.DanteStageBox.DeviceParameterId;
  using GpiOutputParameterId = PRIRORA.DanteStageBox.GpiOutputParameterId;


  [SnapshottableTypes(
      typeof(DeviceParameterId), typeof(AnalogueInputParameterId),
      typeof(AnalogueOutputParameterId), typeof(GpiOutputParameterId))]
  [Export(typeof(SnapshottableTypesProvider))]
  internal sealed class MemoryQueue:SnapshottableTypesProvider{
  }
}
