/*
 * Upgrades the snapshot mementos of one analogue input, per index, from separate mic and line gain
 * values to a single gain value plus a high-sensitivity flag. CopyCondition splits the mementos
 * for each index into current ones (gain, high sensitivity) and legacy ones (mic gain, line gain,
 * input mode, pad), then disposes of them. For automation versions below 7 it asks the context for
 * a memento factory and adds back what BuildMementos yields. BuildMementos takes the input mode
 * from the legacy set and derives the high-sensitivity flag, the gain and, for Line, the pad
 * memento. All lookups match on names built once from the constructor's suffix.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;
using SnapshotGenericStorageMemento =
  PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage.SnapshotGenericStorageMemento;

namespace LiveAudioServer
{
  /// <summary> Convert AnalogueInputModeMemento values. </summary>
  /// <remarks> Interfaces with Blacklight mementos (Analogue Input Mode, Gain, Pad, HighSensitivity). </remarks>
  internal sealed class ViewTreeDriveConverter : PathServiceDriveConverter
  {
    public const int UpgradedAutomationVersion = 7;
    public const AnalogueInputMode PaddedInputMode = AnalogueInputMode.Line;
    /// <summary>
    /// Mic gain is lowered by this amount, for example 10.0 becomes 9.6.
    /// </summary>
    private const double MicGainOffset = 0.4;
    /// <summary>
    /// The offset is negative, so line gain is raised: 0 becomes 35.4 and 20 becomes 55.4.
    /// </summary>
    private const double LineGainOffset = -35.4;

    private static readonly SeverityTraceSource Trace =
      new SeverityTraceSource("AdcParameterValueMementosConverter");

    private readonly string micGainName;
    private readonly string lineGainName;
    private readonly string analogueInputModeName;
    private readonly string gainName;
    private readonly string highSensitivityName;
    private readonly string padName;
    /// <summary>
    /// The memento indices to upgrade; each one is handled on its own in CopyCondition.
    /// </summary>
    private readonly int[] indices;

    /// <summary>
    /// Passed to context.DeployCommand when the replacement mementos are built.
    /// </summary>
    public AutoSection MementoAutoSection { get; set; }

    /// <summary>
    /// Yields the six suffixed field names in a fixed order; the registration code uses them as
    /// storage keys.
    /// </summary>
    public IEnumerable<string> IncreaseProject
    {
      get
      {
        yield return micGainName;
        yield return lineGainName;
        yield return analogueInputModeName;
        yield return gainName;
        yield return highSensitivityName;
        yield return padName;
      }
    }

    public void CopyCondition(
      MenuDriveConverter context,
      AspectOptionsDriveConverter mementos
    )
    {
      Trace.TraceEvent(TraceEventType.Verbose, 0, "Upgrade {0}, mementos: {1}", context, mementos);

      // Below version 7 the current mementos are disposed of and rebuilt; from version 7 on they
      // are left alone.
      var removeMemento = context.AutomationVersion < 7;

      foreach (var index in indices)
      {
        // Materialised once with ToArray, so both finder methods scan the same snapshot for this
        // index.
        var current = mementos.Where(
          memento => memento.Index == index
        )
          .ToArray();

        // Field-name-specific upgrade (i.e new style memento)
        var currentUpgrades = FindCurrentMementos(
          current
        );

        if (currentUpgrades.Any())
        {
          Trace.TraceEvent(TraceEventType.Information, 0, "Upgrade {0} (i: {1}), already upgraded", context,
            index);
          if (removeMemento)
          {
            context.DisposeStream(
              currentUpgrades
            );
          }
        }

        // Field-name-specific (not nec. AnalogueInputModeMemento type/version) - i.e. legacy mementos
        var legacyUpgrades = FindLegacyMementos(
          current
        );

        // Legacy mementos are disposed of whenever any are found, at every automation version.
        if (legacyUpgrades.Any())
        {
          Trace.TraceEvent(TraceEventType.Information, 0, "Upgrade {0} (i: {1}), found: {2}", context,
            index, legacyUpgrades);

          context.DisposeStream(
            legacyUpgrades
          );
        }

        if (removeMemento)
        {
          // The returned object's SortVector(name, value) creates each new named memento.
          var memento = context.DeployCommand(
            index,
            MementoAutoSection
          );

          // Build memento
          var upgraded = new AspectOptionsDriveConverter(
            BuildMementos(memento, legacyUpgrades, currentUpgrades)
            );

          // An empty result is not handed to QuoteActivity.
          if (upgraded.Any())
          {
            Trace.TraceEvent(TraceEventType.Information, 0, "Upgrade {0} (i: {1}), built: {2}", context,
              index, upgraded);
            context.QuoteActivity(upgraded);
          }
        }
      }

      // Called once, after every index has been processed.
      context.BatchBuildEmulator();
    }

    /// <summary>
    /// Without a suffix, the names are the bare field names, for example "Gain".
    /// </summary>
    public ViewTreeDriveConverter(
      params int[] indices
    )
      : this(string.Empty, indices)
    {
      PriroraAssert.Assert(indices != null, "indices != null");
    }

    public ViewTreeDriveConverter(
      string functionNameSuffix,
      params int[] indices
    )
    {
      PriroraAssert.Assert(functionNameSuffix != null, "functionNameSuffix != null");
      PriroraAssert.Assert(indices != null, "indices != null");

      // Names are fixed at construction; the "Is…Memento" predicates compare against them exactly
      // and case-sensitively.
      micGainName = "MicGain" + functionNameSuffix;
      lineGainName = "LineGain" + functionNameSuffix;
      analogueInputModeName = "AnalogueInputMode" + functionNameSuffix;
      gainName = "Gain" + functionNameSuffix;
      highSensitivityName = "HighSensitivity" + functionNameSuffix;
      padName = "Pad" + functionNameSuffix;
      this.indices = indices;
    }

    /// <summary>
    /// Takes the first memento for each legacy name; a name with no match leaves its property null.
    /// </summary>
    private VectorDriveConverter FindLegacyMementos(
      IEnumerable<SnapshotGenericStorageMemento> mementos
    )
    {
      PriroraAssert.Assert(mementos != null, "mementos != null");
      PriroraAssert.Assert(PriroraAssert.ForAll(mementos, m => m != null), "PriroraAssert.ForAll(mementos, m => m != null)");

      return new VectorDriveConverter
      {
        LineGainMemento = mementos.FirstOrDefault(IsLineGainMemento),
        MicGainMemento = mementos.FirstOrDefault(IsMicGainMemento),
        AnalogueInputModeMemento = mementos.FirstOrDefault(IsAnalogueInputModeMemento),
        PadMemento = mementos.FirstOrDefault(IsPadMemento)
      };
    }

    /// <summary>
    /// Takes the first Gain and HighSensitivity mementos; either one may be null.
    /// </summary>
    private DialogContextDriveConverter FindCurrentMementos(
      IEnumerable<SnapshotGenericStorageMemento> mementos
    )
    {
      PriroraAssert.Assert(mementos != null, "mementos != null");
      PriroraAssert.Assert(PriroraAssert.ForAll(mementos, m => m != null), "PriroraAssert.ForAll(mementos, m => m != null)");

      return new DialogContextDriveConverter
      {
        GainMemento = mementos.FirstOrDefault(IsGainMemento),
        HighSensitivityMemento = mementos.FirstOrDefault(IsHighSensitivityMemento)
      };
    }

    /// <summary>
    /// As an iterator, none of this body, asserts included, runs until the returned sequence is
    /// enumerated.
    /// </summary>
    private IEnumerable<SnapshotGenericStorageMemento> BuildMementos(
      SymbolStackDriveConverter memento,
      VectorDriveConverter legacyMementos,
      DialogContextDriveConverter currentMementos
    )
    {
      PriroraAssert.Assert(legacyMementos != null, "legacyMementosSet != null");
      PriroraAssert.Assert(currentMementos != null, "currentMementosSet != null");

      // The input mode comes from the legacy set and drives every conversion below.
      var mode = legacyMementos.DisposeStream();

      // Convert high sensitivity
      if (currentMementos.HighSensitivityMemento == null)
      {
        // A new high-sensitivity memento is yielded only when none exists; otherwise the existing
        // one is updated in place and yielded again, since CopyCondition has queued it for removal.
        yield return memento.SortVector(
          highSensitivityName,
          BoolValueEventArgs.GetBoolValueEventArgs(IsHighSensitivity(mode))
        );
      }
      else
      {
        // The existing memento is reused with its value overwritten: true for Mic, false for Line.
        currentMementos.HighSensitivityMemento.Value = BoolValueEventArgs.GetBoolValueEventArgs(IsHighSensitivity(mode));
        yield return currentMementos.HighSensitivityMemento;
      }

      // The gain memento is always newly created from the legacy gains, whether or not a current
      // Gain memento exists.
      var gainMemento = BuildGainMemento(
        mode,
        legacyMementos,
        memento
      );

      if (gainMemento != null)
      {
        yield return gainMemento;
      }

      // Convert pad
      if (mode == AnalogueInputMode.Line && legacyMementos.PadMemento == null)
      {
        // Line mode implies padding, so a pad memento set to true is created when none exists.
        yield return memento.SortVector(
          padName,
          BoolValueEventArgs.True
        );
      }
      else if (mode == AnalogueInputMode.Line)
      {
        // If a pad memento already exists, only its value is set to true, and it is not yielded.
        legacyMementos.PadMemento.Value = BoolValueEventArgs.True;
      }
    }

    /// <summary>
    /// Mic maps to true and Line to false; any other mode throws ArgumentOutOfRangeException.
    /// </summary>
    private static bool IsHighSensitivity(
      AnalogueInputMode analogueInputMode
    )
    {
      switch (analogueInputMode)
      {
        case AnalogueInputMode.Mic:
          return true;
        case AnalogueInputMode.Line:
          return false;
        default:
          throw new ArgumentOutOfRangeException(nameof(analogueInputMode), @"Mode is invalid");
      }
    }

    private static double GetGain(
      AnalogueInputMode analogueInputMode,
      VectorDriveConverter legacyMementos
    )
    {
      switch (analogueInputMode)
      {
        case AnalogueInputMode.Mic:
          double micGain;
          if (legacyMementos.MicGainMemento == null)
          {
            // With no MicGain memento, the system operating level is used as the base value before
            // the offset.
            micGain = SystemSettingsViewer.TheSettingsViewer.OperatingLevel.GetRealValue();
          }
          else
          {
            var micGainMementoValue = legacyMementos.MicGainMemento.Value as RealValueEventArgs;
            // A present gain memento must hold a real value; any other value type fails this
            // assertion.
            PriroraAssert.Assert(micGainMementoValue != null, "micGainMementoValue != null");
            micGain = micGainMementoValue.RealValue;
          }
          return micGain - MicGainOffset;

        case AnalogueInputMode.Line:
          double lineGain;
          if (legacyMementos.LineGainMemento == null)
          {
            // With no LineGain memento the base is 0, so the result is 35.4.
            lineGain = 0d;
          }
          else
          {
            var lineGainMementoValue = legacyMementos.LineGainMemento.Value as RealValueEventArgs;
            PriroraAssert.Assert(lineGainMementoValue != null, "lineGainMementoValue != null");
            lineGain = lineGainMementoValue.RealValue;
          }
          return lineGain - LineGainOffset;

        default:
          // Modes other than Mic and Line are rejected here.
          throw new NotSupportedException();
      }
    }

    /// <summary>
    /// Wraps the computed gain in a new memento named with this converter's gain name.
    /// </summary>
    private SnapshotGenericStorageMemento BuildGainMemento(
      AnalogueInputMode analogueInputMode,
      VectorDriveConverter legacyMementos,
      SymbolStackDriveConverter memento
    )
    {
      var gain = GetGain(
        analogueInputMode,
        legacyMementos
      );

      var gainMemento = memento.SortVector(
        gainName,
        new RealValueEventArgs(gain)
      );
      return gainMemento;
    }

    /// <summary>
    /// A memento counts as line gain only when its name equals the suffixed name exactly; the
    /// predicates below follow the same rule for their own names.
    /// </summary>
    private bool IsLineGainMemento(
      SnapshotGenericStorageMemento memento
    )
    {
      return memento.Name == lineGainName;
    }

    private bool IsMicGainMemento(
      SnapshotGenericStorageMemento memento
    )
    {
      return memento.Name == micGainName;
    }

    private bool IsAnalogueInputModeMemento(
      SnapshotGenericStorageMemento memento
    )
    {
      return memento.Name == analogueInputModeName;
    }

    private bool IsPadMemento(
      SnapshotGenericStorageMemento memento
    )
    {
      return memento.Name == padName;
    }

    private bool IsGainMemento(
      SnapshotGenericStorageMemento memento
    )
    {
      return memento.Name == gainName;
    }

    private bool IsHighSensitivityMemento(
      SnapshotGenericStorageMemento memento
    )
    {
      return memento.Name == highSensitivityName;
    }
  }
}
