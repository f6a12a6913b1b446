/*
 * Registers one shared memento upgrader with the generic snapshot storage for every field name of
 * the two suffixed converters, paired with each regularity entry. The nested upgrader class hands
 * the same converter and regularity arrays back to its base class, so the registration and the
 * upgrade itself draw on one set of data.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
  public static class NodeConverterDriveConverter
  {
    /// <summary>
    /// Both converters work on index 0 only.
    /// </summary>
    private static readonly int[] Indices =
    {
      0
    };
    private static readonly ViewTreeDriveConverter[] Converters =
    {
      new ViewTreeDriveConverter(" A", Indices)
      {
        MementoAutoSection = AutoSection.Input
      },
      new ViewTreeDriveConverter(" B", Indices)
      {
        MementoAutoSection = AutoSection.Input
      }
    };
    /// <summary>
    /// All four entries are PerChan, so each field name is registered four times under the same
    /// regularity.
    /// </summary>
    private static readonly AssignerRegularity[] Regularities =
    {
      AssignerRegularity.PerChan,
      AssignerRegularity.PerChan,
      AssignerRegularity.PerChan,
      AssignerRegularity.PerChan
    };

    public static void CleanAspect()
    {
      // A single upgrader instance serves every registration.
      var upgrader = new SnapshotStorageGenericStorageUpgrader<MementoUpgrader>();

      // Each converter yields six suffixed names, for example "MicGain A", giving 2 × 6 × 4 = 48
      // RegisterUpgrader calls.
      foreach (var key in
        Converters.SelectMany(
          upgrade => upgrade.IncreaseProject
        )
      )
      {
        foreach (var index in Regularities)
        {
          SnapshotStorageGenericStorage.RegisterUpgrader(
            upgrader,
            key,
            index
          );
        }
      }
    }

    #region Upgrading

    /// <summary> Upgrades AnalogueInputModeMemento values. </summary>
    private sealed class MementoUpgrader : PathEventArgsDriveConverter
    {
      /// <see cref="PathEventArgsDriveConverter.BatchBuildEmulator" />
      protected override IEnumerable<AssignerRegularity> BatchBuildEmulator
        => Regularities;

      /// <see cref="PathEventArgsDriveConverter.DeployCommand" />
      protected override IEnumerable<PathServiceDriveConverter> DeployCommand
        => Converters;
    }

    #endregion
  }
}
