/*
 * Declares the control groups and function groups for a layer manager: surface-wide controls,
 * per-layer and per-bank rows on the source and destination sides, the selected destination layer
 * and bank, and per-console path panels. Most group ids are made once in static fields, as one
 * control id and function id pair per regular of a regularity, and GroupIdsForStaticAssignment
 * exposes all those pairs as one sequence. Each of the two overrides calls four helpers in the
 * order surface, layer, bank, path. Each helper constructs groups from those ids, or from a name
 * and a loop over regulars, and fills them with control or function names. Path function groups
 * are made from the specifiers of every path regularity and hold seven functions each, in the same
 * order as the seven path panel controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// Group contents are fixed: the helpers read only constants and static fields, so every build
    /// produces the same set of groups.
    /// </summary>
    internal class LayerManagerGroups : GroupBuilder
    {
        public const string SelectedSourceLayerFunctionGroupName = "LayerManagerSelectedSourceLayerFunctions";
        public const string SelectedDestLayerFunctionGroupName = "LayerManagerSelectedDestLayerFunctions";
        public const string SelectedSourceBankFunctionGroupName = "LayerManagerSelectedSourceBankFunctions";
        public const string SelectedDestBankFunctionGroupName = "LayerManagerSelectedDestBankFunctions";
        /// <summary>
        /// One name serves every PerConsole regular, so the path control groups differ only by
        /// their regular.
        /// </summary>
        public const string SourcePathsControlGroupName = "LayerManagerSourcePathsControls";
        public const string DestPathsControlGroupName = "LayerManagerDestPathsControls";
        public const string PathsFunctionGroupName = "LayerManagerPathsFunctions";

        /// <summary>
        /// Computed once during type initialization by expanding each path regularity into its
        /// function group specifiers. BuildPathFunctionGroups makes one group per entry, so the
        /// array's length equals the number of path function groups.
        /// </summary>
        private static readonly FunctionGroupSpecifier[] s_allPathGroupSpecifiers = PathRegularityConfig.AllPathRegularities
            .SelectMany(r => GetFunctionGroupSpecifiers(r)).ToArray();

        /// <summary>
        /// Each of these ids is a single PerMaster id at regular 1, so only one such group exists
        /// rather than one per regular.
        /// </summary>
        public static ControlGroupId SelectedSourceLayerControlGroupId = new ControlGroupId("LayerManagerSelectedSourceLayerControls", AssignerRegularity.PerMaster, 1, 0);
        public static ControlGroupId SelectedDestLayerControlGroupId = new ControlGroupId("LayerManagerSelectedDestLayerControls", AssignerRegularity.PerMaster, 1, 0);
        public static ControlGroupId SelectedSourceBankControlGroupId = new ControlGroupId("LayerManagerSelectedSourceBankControls", AssignerRegularity.PerMaster, 1, 0);
        public static ControlGroupId SelectedDestBankControlGroupId = new ControlGroupId("LayerManagerSelectedDestBankControls", AssignerRegularity.PerMaster, 1, 0);
                
        /// <summary>
        /// Each pair uses the same regularity and regular in both ids, which keeps a regular's
        /// control group and function group lined up. These are deferred LINQ queries, so each
        /// enumeration creates new id objects. That happens in each Build helper and in every pass
        /// over GroupIdsForStaticAssignment.
        /// </summary>
        private static readonly IEnumerable<Tuple<ControlGroupId, FunctionGroupId>> s_surfaceGroupIds = MakeGroupIds("LayerManagerSurfaceControls", "LayerManagerSurfaceFunctions", AssignerRegularity.PerSurface);
        private static readonly IEnumerable<Tuple<ControlGroupId, FunctionGroupId>> s_sourceLayersGroupIds = MakeGroupIds("LayerManagerSourceLayersControls", "LayerManagerSourceLayersFunctions", AssignerRegularity.PerLayer);
        private static readonly IEnumerable<Tuple<ControlGroupId, FunctionGroupId>> s_destLayersGroupIds = MakeGroupIds("LayerManagerDestLayersControls", "LayerManagerDestLayersFunctions", AssignerRegularity.PerLayer);
        private static readonly IEnumerable<Tuple<ControlGroupId, FunctionGroupId>> s_sourceBanksGroupIds = MakeGroupIds("LayerManagerSourceBanksControls", "LayerManagerSourceBanksFunctions", AssignerRegularity.PerBank);
        private static readonly IEnumerable<Tuple<ControlGroupId, FunctionGroupId>> s_destBanksGroupIds = MakeGroupIds("LayerManagerDestBanksControls", "LayerManagerDestBanksFunctions", AssignerRegularity.PerBank);
        /// <summary>
        /// Joins the five sequences in the order surface, source layers, dest layers, source banks,
        /// dest banks. Static initializers run in textual order, so this field must stay below the
        /// five it joins. Placed above them, Concat would receive null and throw
        /// ArgumentNullException during type initialization.
        /// </summary>
        public static IEnumerable<Tuple<ControlGroupId, FunctionGroupId>> GroupIdsForStaticAssignment
            = s_surfaceGroupIds.Concat(s_sourceLayersGroupIds).Concat(s_destLayersGroupIds).Concat(s_sourceBanksGroupIds).Concat(s_destBanksGroupIds);

        private static IEnumerable<Tuple<ControlGroupId, FunctionGroupId>> MakeGroupIds(string controlGroupName, string functionGroupName, AssignerRegularity regularity)
        {
            // Enumerable.Range takes a start and a count, so the regulars run from Min() to Min()
            // + NumRegulars() - 1. For example, a Min of 1 and a NumRegulars of 8 give regulars 1
            // to 8.
            return Enumerable.Range(regularity.Min(), regularity.NumRegulars()).Select(regular
                => new Tuple<ControlGroupId, FunctionGroupId>(
                    new ControlGroupId(controlGroupName, regularity, regular, 0),
                    new FunctionGroupId(functionGroupName, regularity, regular, 0)));
        }

        /// <summary>
        /// The helpers only construct groups and add names to them, and none of them reads
        /// another's result.
        /// </summary>
        protected override void BuildControlGroups()
        {
            BuildSurfaceControlGroups();
            BuildLayerControlGroups();
            BuildBankControlGroups();
            BuildPathControlGroups();
        }

        /// <summary>
        /// Uses the same surface, layer, bank, path order as BuildControlGroups.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            BuildSurfaceFunctionGroups();
            BuildLayerFunctionGroups();
            BuildBankFunctionGroups();
            BuildPathFunctionGroups();
        }

        private static void BuildSurfaceControlGroups()
        {
            // Builds one group per PerSurface regular, each with the same fourteen controls. They
            // cover the layer pickers, tile selectors, drag-and-drop targets and the destination
            // delete control.
            foreach (var controlGroup in s_surfaceGroupIds.Select(pair => new ControlGroup(pair.Item1)))
            {
                controlGroup.AddControl("Source.SystemLayers");
                controlGroup.AddControl("Source.UserLayers");
                controlGroup.AddControl("Source.CurrentTile");
                controlGroup.AddControl("Source.TileList");
                controlGroup.AddControl("Destination.UserLayers");
                controlGroup.AddControl("Destination.CurrentTile");
                controlGroup.AddControl("Destination.TileList");
                controlGroup.AddControl("Source.PathDragDrop");
                controlGroup.AddControl("Destination.PathDragDrop");
                controlGroup.AddControl("Destination.Delete");
                controlGroup.AddControl("Source.LayerDragDrop");
                controlGroup.AddControl("Destination.LayerDragDrop");
                controlGroup.AddControl("Source.BankDragDrop");
                controlGroup.AddControl("Destination.BankDragDrop");
            }
        }

        private static void BuildLayerControlGroups()
        {
            // The Selected, Colour and Name controls come in the same order as the Select, Colour
            // and Name functions added in BuildLayerFunctionGroups.
            foreach (var controlGroup in s_sourceLayersGroupIds.Select(pair => new ControlGroup(pair.Item1)))
            {
                controlGroup.AddControl("Source.Layer.Selected");
                controlGroup.AddControl("Source.Layer.Colour");
                controlGroup.AddControl("Source.Layer.Name");
            }

            foreach (var controlGroup in s_destLayersGroupIds.Select(pair => new ControlGroup(pair.Item1)))
            {
                controlGroup.AddControl("Destination.Layer.Selected");
                controlGroup.AddControl("Destination.Layer.Colour");
                controlGroup.AddControl("Destination.Layer.Name");
            }

            // Only one selected destination layer group is built, from the PerMaster id at regular
            // 1. Its two controls follow the colour-then-name order of the
            // SelectedDestLayerFunctions groups.
            var selectedDestLayerControlGroup = new ControlGroup((SelectedDestLayerControlGroupId));
            selectedDestLayerControlGroup.AddControl("Layer.SelectedColour");
            selectedDestLayerControlGroup.AddControl("Layer.SelectedName");            
        }

        private static void BuildBankControlGroups()
        {
            // Uses the same three-control layout as the layer rows, applied to each PerBank
            // regular.
            foreach (var controlGroup in s_sourceBanksGroupIds.Select(pair => new ControlGroup(pair.Item1)))
            {
                controlGroup.AddControl("Source.Bank.Selected");
                controlGroup.AddControl("Source.Bank.Colour");
                controlGroup.AddControl("Source.Bank.Name");
            }

            foreach (var controlGroup in s_destBanksGroupIds.Select(pair => new ControlGroup(pair.Item1)))
            {
                controlGroup.AddControl("Destination.Bank.Selected");
                controlGroup.AddControl("Destination.Bank.Colour");
                controlGroup.AddControl("Destination.Bank.Name");
            }

            // As for layers, there is a single selected destination bank group, with colour then
            // name.
            var selectedDestBankControlGroup = new ControlGroup((SelectedDestBankControlGroupId));
            selectedDestBankControlGroup.AddControl("Bank.SelectedColour");
            selectedDestBankControlGroup.AddControl("Bank.SelectedName");
        }

        private static void BuildPathControlGroups()
        {
            // Loops over PerConsole regulars from Min to Max inclusive and builds one source path
            // group per regular. Its seven controls line up, position for position, with the slots
            // of each path function group.
            for (int regular = AssignerRegularity.PerConsole.Min(); regular <= AssignerRegularity.PerConsole.Max(); regular++)
            {
                var sourcePathsControlGroup = new ControlGroup(SourcePathsControlGroupName, AssignerRegularity.PerConsole, regular, 0);
                sourcePathsControlGroup.AddControl("Source.PathPanel.PathVisibility");
                sourcePathsControlGroup.AddControl("Source.PathPanel.PathNumber");
                sourcePathsControlGroup.AddControl("Source.PathPanel.PathType");
                sourcePathsControlGroup.AddControl("Source.PathPanel.PathFormatName");
                sourcePathsControlGroup.AddControl("Source.PathPanel.InfoPanel.PathName");
                sourcePathsControlGroup.AddControl("Source.PathPanel.InfoPanel.PathRalvodor");
                sourcePathsControlGroup.AddControl("Source.PathPanel.InfoPanel.PathColour");
            }

            // This second loop over the same range builds the destination groups. They hold the
            // same seven controls under the Destination prefix, so both sides share one function
            // layout.
            for (int regular = AssignerRegularity.PerConsole.Min(); regular <= AssignerRegularity.PerConsole.Max(); regular++)
            {
                var destPathsControlGroup = new ControlGroup(DestPathsControlGroupName, AssignerRegularity.PerConsole, regular, 0);
                destPathsControlGroup.AddControl("Destination.PathPanel.PathVisibility");
                destPathsControlGroup.AddControl("Destination.PathPanel.PathNumber");
                destPathsControlGroup.AddControl("Destination.PathPanel.PathType");
                destPathsControlGroup.AddControl("Destination.PathPanel.PathFormatName");
                destPathsControlGroup.AddControl("Destination.PathPanel.InfoPanel.PathName");
                destPathsControlGroup.AddControl("Destination.PathPanel.InfoPanel.PathRalvodor");
                destPathsControlGroup.AddControl("Destination.PathPanel.InfoPanel.PathColour");
            }
        }
        private static void BuildSurfaceFunctionGroups()
        {
            // Each PerSurface group gets fourteen functions. The two ChannelTileIDsAndNames
            // entries are given an explicit PerConsole regularity at regular 0 rather than the
            // group's own, so every surface group names that same PerConsole function.
            foreach (var functionGroup in s_surfaceGroupIds.Select(pair => new FunctionGroup(pair.Item2)))
            {
                functionGroup.AddFunction("Source.SelectSystemLayerType");
                functionGroup.AddFunction("Source.SelectUserLayerType");
                functionGroup.AddFunction("Source.SelectTile");
                functionGroup.AddFunction("Source.ChannelTileIDsAndNames", AssignerRegularity.PerConsole, 0, 0);

                functionGroup.AddFunction("Dest.SelectUserLayerType");
                functionGroup.AddFunction("Dest.SelectTile");
                functionGroup.AddFunction("Dest.ChannelTileIDsAndNames", AssignerRegularity.PerConsole, 0, 0);

                functionGroup.AddFunction("Source.BankEdit");
                functionGroup.AddFunction("Dest.BankArrange");
                functionGroup.AddFunction("Dest.BankDelete");

                functionGroup.AddFunction("Source.LayerDragDrop");
                functionGroup.AddFunction("Dest.LayerSideDrop");

                functionGroup.AddFunction("Source.BankDragDrop");
                functionGroup.AddFunction("Dest.BankSideDrop");
            }
        }

        private static void BuildLayerFunctionGroups()
        {
            // Each PerLayer regular gets its own source and destination function group, paired
            // with the control group of the same regular.
            foreach (var functionGroup in s_sourceLayersGroupIds.Select(pair => new FunctionGroup(pair.Item2)))
            {
                functionGroup.AddFunction("Source.SelectLayer");
                functionGroup.AddFunction("Source.LayerColour");
                functionGroup.AddFunction("Source.LayerName");
            }

            foreach (var functionGroup in s_destLayersGroupIds.Select(pair => new FunctionGroup(pair.Item2)))
            {
                functionGroup.AddFunction("Dest.SelectLayer");
                functionGroup.AddFunction("Dest.LayerColour");
                functionGroup.AddFunction("Dest.LayerName");
            }

            // Unlike the single selected layer control group, these function groups are built once
            // per PerLayer regular under one shared name, so the regular is the only thing telling
            // them apart.
            for (int regular = AssignerRegularity.PerLayer.Min(); regular <= AssignerRegularity.PerLayer.Max(); regular++)
            {
                var selectedDestLayerFunctionGroup = new FunctionGroup(SelectedDestLayerFunctionGroupName, AssignerRegularity.PerLayer, regular, 0);
                selectedDestLayerFunctionGroup.AddFunction("Dest.LayerColour");
                selectedDestLayerFunctionGroup.AddFunction("Dest.LayerName");                
            }
        }

        private static void BuildBankFunctionGroups()
        {
            // Uses the same select, colour, name pattern as the layer function groups, once per
            // PerBank regular.
            foreach (var functionGroup in s_sourceBanksGroupIds.Select(pair => new FunctionGroup(pair.Item2)))
            {
                functionGroup.AddFunction("Source.SelectBank");
                functionGroup.AddFunction("Source.BankColour");
                functionGroup.AddFunction("Source.BankName");
            }

            foreach (var functionGroup in s_destBanksGroupIds.Select(pair => new FunctionGroup(pair.Item2)))
            {
                functionGroup.AddFunction("Dest.SelectBank");
                functionGroup.AddFunction("Dest.BankColour");
                functionGroup.AddFunction("Dest.BankName");
            }

            // As for layers, one colour-and-name group is built for every PerBank regular under
            // one shared name.
            for (int regular = AssignerRegularity.PerBank.Min(); regular <= AssignerRegularity.PerBank.Max(); regular++)
            {
                var selectedDestBankFunctionGroup = new FunctionGroup(SelectedDestBankFunctionGroupName, AssignerRegularity.PerBank, regular, 0);
                selectedDestBankFunctionGroup.AddFunction("Dest.BankColour");
                selectedDestBankFunctionGroup.AddFunction("Dest.BankName");
            }            
        }

        private static void BuildPathFunctionGroups()
        {
            // Builds one group per specifier, across every path regularity.
            foreach (var functionGroupSpecifier in s_allPathGroupSpecifiers)
            {
                // For a slave regularity, the type label uses the long label of its master
                // regularity, so a slave path shows its master's label. Any other regularity uses
                // its own long label.
                var labelDisplayFunctionId = CommonFunctionStore.GetDisplayFunctionId(
                    (functionGroupSpecifier.Regularity.IsSlaveRegularity()
                        ? functionGroupSpecifier.Regularity.GetMasterRegularity()
                        : functionGroupSpecifier.Regularity).LongLabel());
                // The number slot displays the specifier's own regularity and regular through the
                // format string {0}. Unlike the label, it is not mapped to the master regularity.
                var numericDisplayFunctionId = CommonTempestFunctionStore.GetRegularFormatDisplayFunction(
                    functionGroupSpecifier.Regularity, functionGroupSpecifier.Regular, "{0}", false);

                // Each path function group has exactly seven functions, in the same order as the
                // seven PathPanel controls. That order is: visibility (LED), number, type, format,
                // name, ralvodor and colour.
                var pathGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(PathsFunctionGroupName));
                // Slots one to three hold the LED-on function for visibility, then the numeric
                // display, then the label display for the type.
                pathGroup.AddFunction(LedOnId);
                pathGroup.AddFunction(numericDisplayFunctionId);
                pathGroup.AddFunction(labelDisplayFunctionId);
                // Only formatted path regularities get a network-located Format function on the
                // audio server in slot four.
                if (PathRegularityConfig.IsFormattedPath(functionGroupSpecifier.Regularity))
                {
                    GroupBuilderNetworkLocationHelpers.AddFunction(pathGroup, "Format", null, null, null, AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    // NoFunctionId fills the format slot for paths without a format. This keeps
                    // the label, ralvodor and colour functions at positions five to seven, in line
                    // with their controls.
                    pathGroup.AddFunction(NoFunctionId);
                }
                // Name, ralvodor and colour are network-located for every path regularity, whether
                // or not it is formatted.
                GroupBuilderNetworkLocationHelpers.AddFunction(pathGroup, "PathLabel", null, null, null, AssignerFunctionLocation.AudioServer);
                // Ralvodor and colour fill slots six and seven, after PathLabel in slot five.
                GroupBuilderNetworkLocationHelpers.AddFunction(pathGroup, "PathRalvodor", null, null, null, AssignerFunctionLocation.AudioServer);
                GroupBuilderNetworkLocationHelpers.AddFunction(pathGroup, "PathColour", null, null, null, AssignerFunctionLocation.AudioServer);
            }
        }
    }
}
