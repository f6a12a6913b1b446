using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.UIConfig;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;

namespace PRIRORA.LiveTabletBridge.AssignerConfig {
  /// <summary>
  /// This class holds GroupBuilder shared functions that are not otherwise
  /// tied to a specific processor type.
  /// </summary>
  class GroupSharedFunctions : GroupBuilder {
    /// <summary>
    /// The functions are built only once - set by BuildPathHelperFunctions().
    /// </summary>
    static bool m_functionsBuilt;

    /// <summary>
    /// This group builder does not define any control groups.
    /// </summary>
    protected override void BuildControlGroups() {      
    }

    /// <summary>
    /// This group builder does not define any function groups.
    /// </summary>
    protected override void BuildFunctionGroups() {
    }

    /// <summary>
    /// This group builder does not define any selection functions.
    /// </summary>
    protected override void BuildSelectionFunctions() {
    }

    /// <summary>
    /// Build the shared path helper functions.
    /// </summary>
    protected override void BuildHelperFunctions() {
      BuildPathHelperFunctions();
    }


    /// <summary>
    /// Builds the momentary Solo and combined Solo/SIP helper functions for
    /// every path, once.
    /// </summary>
    static void BuildPathHelperFunctions() {
      // This guard is static, so the switches are created once per process even when there are
      // many builder instances. It is not made thread safe.
      if (!m_functionsBuilt) {
        m_functionsBuilt = true;

        // Create momentary Solo and SIP corresponding to latching Solo. The
        // functions are unique per regularity and regular.
        foreach (FunctionGroupSpecifier groupSpec in PathRegularityConfig
                        .AllPathRegularities
                        .Select(curRegularity => GetFunctionGroupSpecifiers( curRegularity))
                        .SelectMany(x => x)) {

          var regularity = groupSpec.Regularity;
          var numRegular = groupSpec.Regular;

          if (PathRegularityConfig.HasSolo(regularity)) {
            // The momentary Solo switch must exist before it can be used as the first input of the
            // combined switch below.
            new LatchToMomentarySwitch("Solo", regularity, numRegular, 0,
                                       "Momentary.Solo",
                                       AssignerFunctionLocation.AudioServer, true);
          }

          // A combined switch is built only for paths that have both Solo and SIP.
          if (PathRegularityConfig.HasSolo(regularity) &&
              PathRegularityConfig.HasSoloInPlace(regularity)) {

            // Combining Solo momentary and SIP momentary, switched by the
            // device's SoloInPlaceEnable function.
            FunctionId[] pathFunctionIds =  {
              new NetworkFunctionId("Momentary.Solo", regularity,
                                                       numRegular, 0,
                                                       AssignerFunctionLocation.Here),
              new NetworkFunctionId("PressHold.SIP", regularity,
                                                       numRegular, 0,
                                                       AssignerFunctionLocation.AudioServer),
              new FunctionId( "CombinedSoloSIP", regularity,
                                                       numRegular, 0)
            };

            // SoloInPlaceEnable is a single device function, and it chooses between the momentary
            // Solo and SIP inputs for every path.
            NetworkFunctionId enableFuncId =
                              new NetworkFunctionId("SoloInPlaceEnable",
                                                     AssignerRegularity.PerConsole,
                                                     0, 0,
                                                     AssignerFunctionLocation.AudioServer);

            new TwoToOneSwitch( pathFunctionIds[0],
                                pathFunctionIds[1],
                                pathFunctionIds[2], enableFuncId);
          }
        }
      }
    }

    public static NetworkFunctionId GetMaxPathCountFunctionId(
                                             AssignerRegularity regularity) {
      string maxCountFuncName =
      AssignerRegularityHelper.IsMasterRegularity(regularity) ?
                                                            "MaxSlaves" : "MaxPaths";

      return new NetworkFunctionId( regularity + maxCountFuncName,
                                    AssignerRegularity.PerConsole, 0, 0,
                                    AssignerFunctionLocation.AudioServer);
    }
  }
}
