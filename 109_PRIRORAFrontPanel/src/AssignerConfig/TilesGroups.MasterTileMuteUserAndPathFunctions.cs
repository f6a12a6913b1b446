/*
 * Builds the master tile's function groups. One method makes per-console mute switch groups,
 * numbered from 1 to NumMuteUserSwitches, each holding a control-surface function and a setup-menu
 * function. It also makes user switch groups that hold soft-key placeholders and registers them
 * with the soft key manager under MuteUser. The other method makes one fader function group per
 * path regularity specifier. It fills a fixed sequence of columns and uses NoFunctionId for any
 * column the regularity lacks, so each column keeps its position.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib.SoftKeys;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    internal partial class TilesGroups : GroupBuilder
    {
        /// <summary>
        /// Build any Dynamic Mute User Switch function groups
        /// </summary>
        private void BuildMasterTileMuteUserSwitchFunctionGroups()
        {
            // Create the Function Group to house the set of 10 mute buttons
            FunctionGroup functionGroup = new FunctionGroup("MasterTile.MuteSwitchesFunctions", AssignerRegularity.PerConsole, 0, 0);

            // Create the 10 mute indexed FunctionGroups.
            for (int index = 1; index <= NumMuteUserSwitches; ++index)
            {
                // The mute index goes in the group's first index slot under PerMuteGroup, while
                // the functions below carry it in their second slot under PerConsole; for index 3
                // that gives group (PerMuteGroup, 3, 0) and functions (PerConsole, 0, 3).
                FunctionGroup muteFunctionGroup = new FunctionGroup("MuteGroupMasterFunctionGroup", AssignerRegularity.PerMuteGroup, index, 0);
                // The loop starts at 1, so keys run MuteSwitch1, MuteSwitch2 and so on, with no
                // MuteSwitch0.
                functionGroup.AddFunctionGroup(muteFunctionGroup, "MuteSwitch" + index);

                // The same index is used for both functions; only the location differs, so the
                // same switch reaches the control surface and the setup menu.
                GroupBuilderNetworkLocationHelpers.AddFunction(muteFunctionGroup,
                    "MuteGroupingMasterSwitch", AssignerRegularity.PerConsole, 0, index,
                    AssignerFunctionLocation.ControlSurface);
                GroupBuilderNetworkLocationHelpers.AddFunction(muteFunctionGroup,
                    "MuteGroupingMasterSetupSwitch", AssignerRegularity.PerConsole, 0, index,
                    AssignerFunctionLocation.SetupMenu);

                // Two Groups of functions but with the same ids. The earlier one is for Assigner functions and the later for the Setup menu,
                // with the second taking precedence in the KeyMap
                FunctionGroup setupMuteFunctionGroup = new FunctionGroup("MuteGroupMasterFunctionGroup.Setup",
                    AssignerRegularity.PerMuteGroup, index, 0);
                GroupBuilderNetworkLocationHelpers.AddFunction(setupMuteFunctionGroup,
                    "MuteGroupingMasterSetupSwitch", AssignerRegularity.PerConsole, 0, index,
                    AssignerFunctionLocation.SetupMenu);
                GroupBuilderNetworkLocationHelpers.AddFunction(setupMuteFunctionGroup,
                    "MuteGroupingMasterSetupSwitch", AssignerRegularity.PerConsole, 0, index,
                    AssignerFunctionLocation.SetupMenu);
            }

            // Create User tiles FunctionGroups. The functions inside it will be populated dynamically from the soft keys
            FunctionGroup userTilesFunctionGroup = new FunctionGroup("MasterTile.UserSwitchesFunctions", AssignerRegularity.PerConsole, 0, 0);

            // Create the indexed FunctionGroup containing only Placeholders, to be 
            // replaced by the soft keys
            for (int index = 1; index <= NumMuteUserSwitches; ++index)
            {
                // Unlike the mute groups, the index sits in the second slot under PerConsole
                // regularity, matching the functions of the mute groups rather than the groups
                // themselves.
                SoftKeyFunctionGroup userTileFunctionGroup = new SoftKeyFunctionGroup("UserSwitchFunctionGroup",
                    AssignerRegularity.PerConsole, 0, index);

                userTilesFunctionGroup.AddFunctionGroup(userTileFunctionGroup,
                    "UserSwitch" + index);

                // The placeholder is tagged with the same index as the group, so switch N gets
                // placeholder N.
                userTileFunctionGroup.AddPlaceholderFunction(index);
                // NoFunctionId follows the placeholder, so each user switch group holds two
                // entries.
                userTileFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);

                // Registration happens once per index, after the group already holds its
                // placeholder and NoFunctionId entries.
                SoftKeyFunctionGroupManager.TheInstance.AddSoftKeyFunctionGroups(SoftKeyGroupId.MuteUser, userTileFunctionGroup);
            }
        }

        /// <summary>
        /// Build the Master Tile fader function groups for every path regularity
        /// </summary>
        private void BuildMasterTilePathFunctionGroups()
        {
            // Flattens the specifiers of every path regularity into one sequence, grouped by
            // regularity in AllPathRegularities order; the query is evaluated lazily as the loop
            // below iterates.
            IEnumerable<FunctionGroupSpecifier> masterTileFunctionGroupSpecifiers =
              from curRegularity in PathRegularityConfig.AllPathRegularities
              from spec in GetFunctionGroupSpecifiers(curRegularity)
              select spec;

            foreach (FunctionGroupSpecifier curSpecifier in masterTileFunctionGroupSpecifiers)
            {
                AssignerRegularity curRegularity = curSpecifier.Regularity;

                // The group id is derived from the specifier plus the fixed base name, so each
                // specifier yields its own fader group.
                FunctionGroup functionGroup = new FunctionGroup(curSpecifier.ToFunctionGroupId("MasterTile.FaderFunctions"));

                // Follow Solo columns
                bool isMomentary;
                // isMomentary is set by HasSolo but read only when the regularity has no
                // solo-in-place.
                if (PathRegularityConfig.HasSolo(curRegularity, out isMomentary))
                {
                    // Solo-in-place takes precedence and selects the combined function regardless
                    // of isMomentary.
                    if (PathRegularityConfig.HasSoloInPlace(curRegularity))
                    {
                        GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup, "CombinedFollowSoloSIP", null, null, null, AssignerFunctionLocation.SetupMenu);
                    }
                    else
                    {
                        GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup, isMomentary ? "Momentary.Follow.Solo" : "Follow.Solo", null, null, null, AssignerFunctionLocation.SetupMenu);
                    }
                }
                else
                {
                    // Whatever the branch, exactly one entry fills this first column: a
                    // solo-following function, FaderDim, or NoFunctionId.
                    if (PathRegularityConfig.HasFaderDim(curRegularity))
                    {
                        GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup, "FaderDim", null, null, null, AssignerFunctionLocation.ControlSurface);
                    }
                    else
                    {
                        functionGroup.AddFunction(NoFunctionId);
                    }
                }

                // The path query function
                if (PathRegularityConfig.HasDawControlFunctions(curRegularity))
                {
                    // Regularities with DAW control functions get the DAW query sub-group by id;
                    // all others get the plain query sub-group.
                    functionGroup.AddFunctionGroup("Chan/MasterTile.QueryFunctions.DAW");
                }
                else
                {
                    functionGroup.AddFunctionGroup("Chan/MasterTile.QueryFunctions.Query");
                }

                // Mute column
                GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup, "FaderMute", null, null, null, AssignerFunctionLocation.ControlSurface);

                // Encoder column
                functionGroup.AddFunction(NoFunctionId);

                // Fader column
                GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup, "FaderGain", null, null, null, AssignerFunctionLocation.ControlSurface);

                // Meter column
                if (PathRegularityConfig.HasMeter(curRegularity, true))
                {
                    // HasMeter is called with true as its second argument; without a meter, the
                    // column is filled with NoFunctionId below.
                    GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup, "Meter", null, null, null, AssignerFunctionLocation.ControlSurface);
                }
                else
                {
                    functionGroup.AddFunction(NoFunctionId);
                }

                // Gate GR column
                if (PathRegularityConfig.HasDynamics(curRegularity))
                {
                    // Gate and comp columns both depend on the same HasDynamics check, so they are
                    // either both real meters or both NoFunctionId.
                    GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup, "GateMeter", null, null, null, AssignerFunctionLocation.ControlSurface);
                }
                else
                {
                    functionGroup.AddFunction(NoFunctionId);
                }

                // Comp GR column
                if (PathRegularityConfig.HasDynamics(curRegularity))
                {
                    GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup, "CompMeter", null, null, null, AssignerFunctionLocation.ControlSurface);
                }
                else
                {
                    // NoFunctionId keeps the comp column present as the last entry, even for
                    // regularities without dynamics.
                    functionGroup.AddFunction(NoFunctionId);
                }
            }
        }
    }
}
