/*
 * Defines the assigner control groups and function groups used by the meters display.
 * DatabaseSerializer.DeployCommand creates a MetersDisplayGroupConfig and calls its
 * AttachRegistry; AppStartup calls DeployCommand before the main window exists. The two overrides
 * each build the channel, master and focus groups in that order. The group names and regularities
 * must match those that ProjectFactory.MakeInitialAssignments later pairs: "MetersDisplayControls"
 * Local 1 to 12, "BlankMetersDisplayFunction" TailSignal 0,0, and the "MasterMeterDisplay" Output
 * groups.
 */
using System.Collections.Generic;
using System.Linq;
using GraphicsAssigner;
using AssignerGroups;
using PRIRORA.UtilsLib;
using PRIRORA.UIConfig;
using System.Windows;
using PRIRORA.NetworkTypes;

namespace MetersDisplay
{
    internal class MetersDisplayGroupConfig : ConfigSerializer
    {
        protected override void BuildControlGroups()
        {
            BuildChannelMeterControlGroups();
            BuildMasterMeterControlGroup();
            BuildFocusMeterControlGroup();
        }

        protected override void BuildFunctionGroups()
        {
            BuildChannelMeterFunctionGroups();
            BuildMasterMeterFunctionGroup();
            BuildFocusMeterFunctionGroup();
        }

        private void BuildChannelMeterControlGroups()
        {
            // The loop runs from 1 to 12 inclusive, giving twelve Local groups whose indices line
            // up with meter1 to meter12 and with the 1 to 12 range used in MakeInitialAssignments.
            for (int i = 1; i <= 12; i++)
            {
                // Every channel group receives the same five control names. The master and focus
                // groups below use the same five suffixes under their own prefix.
                AspectToken cg = new AspectToken("MetersDisplayControls", AssignerRegularity.Local, i);
                cg.ExtractTextFile("MetersDisplay.SignalMeter");
                cg.ExtractTextFile("MetersDisplay.MeterVisibility");
                cg.ExtractTextFile("MetersDisplay.MeterAutoExpand");
                cg.ExtractTextFile("MetersDisplay.ChannelBarSelect");
                cg.ExtractTextFile("MetersDisplay.ToggleExpansion");
            }
        }

        private void BuildMasterMeterControlGroup()
        {
            AspectToken cg = new AspectToken("MasterMeterDisplayControls", AssignerRegularity.Output);
            cg.ExtractTextFile("MasterMeterDisplay.SignalMeter");
            cg.ExtractTextFile("MasterMeterDisplay.MeterVisibility");
            cg.ExtractTextFile("MasterMeterDisplay.MeterAutoExpand");
            cg.ExtractTextFile("MasterMeterDisplay.ChannelBarSelect");
            cg.ExtractTextFile("MasterMeterDisplay.ToggleExpansion"); 
        }

        private void BuildFocusMeterControlGroup()
        {
            AspectToken cg = new AspectToken("FocusMeterDisplayControls", AssignerRegularity.Output);
            cg.ExtractTextFile("FocusMeterDisplay.SignalMeter");
            cg.ExtractTextFile("FocusMeterDisplay.MeterVisibility");
            cg.ExtractTextFile("FocusMeterDisplay.MeterAutoExpand");
            cg.ExtractTextFile("FocusMeterDisplay.ChannelBarSelect");
            cg.ExtractTextFile("FocusMeterDisplay.ToggleExpansion"); 
        }

        private void BuildChannelMeterFunctionGroups()
        {
            // Flattens every drive table of every regularity in ExtractPackage into one sequence.
            // For example, two regularities with 3 and 2 tables give 5 function groups; an empty
            // ExtractPackage gives none, and only the blank group is built.
            IEnumerable<DriveTable> driveTables =
                from regularity in StubQueueAspectToken.ExtractPackage
                from driveTable in ConfigSerializer.AttachPage(regularity)
                select driveTable;

            foreach (DriveTable driveTable in driveTables)
            {
                // Each group's id comes from the drive table, and whether it has a path is decided
                // per regularity by SearchMenu.
                BuildMeterFunctionGroup(driveTable.PublishClient("MetersDisplayFunctions"), StubQueueAspectToken.SearchMenu(driveTable.Regularity));
            }

            // This group is always added after the per-table groups and is built with hasPath
            // false. Its id is the fallback function group named in MakeInitialAssignments.
            BuildMeterFunctionGroup(new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.TailSignal, 0, 0), false);
        }

        /// <summary>
        /// Both branches attach five entries, with "MeterExpanded" (TailSignal 0,0,
        /// LastAssemblyFunctions) third and fifth. The path branch starts with a "Meter" function
        /// and an "IsMasterSelectedPath" entry, while the pathless branch uses queryID and
        /// sessionCache instead.
        /// </summary>
        private void BuildMeterFunctionGroup(FunctionGroupId groupId, bool hasPath)
        {
            DomainService dep = new DomainService(groupId);
            if (hasPath)
            {
                dep.AttachPage("Meter", null, null, null, AssignerFunctionLocation.NewDepthFunctions);
                dep.AttachPage(activeFont);
                dep.AttachPage("MeterExpanded", AssignerRegularity.TailSignal, 0, 0, AssignerFunctionLocation.LastAssemblyFunctions);
                dep.AttachPage("IsMasterSelectedPath", null, null, null, AssignerFunctionLocation.LastAssemblyFunctions);
                dep.AttachPage("MeterExpanded", AssignerRegularity.TailSignal, 0, 0, AssignerFunctionLocation.LastAssemblyFunctions);
            }
            else
            {
                dep.AttachPage(queryID);
                dep.AttachPage(sessionCache);
                dep.AttachPage("MeterExpanded", AssignerRegularity.TailSignal, 0, 0, AssignerFunctionLocation.LastAssemblyFunctions);
                dep.AttachPage(queryID);
                dep.AttachPage("MeterExpanded", AssignerRegularity.TailSignal, 0, 0, AssignerFunctionLocation.LastAssemblyFunctions);
            }
        }     

        /// <summary>
        /// Five entries: the master fader path loader, activeFont, sessionCache, the select-path
        /// function and queryID. The focus group below follows the same order with its own path and
        /// select types.
        /// </summary>
        private void BuildMasterMeterFunctionGroup()
        {
            DomainService dep = new DomainService("MasterMeterDisplayFunctions", AssignerRegularity.Output);
            dep.AttachPage(new RegistryLoader("MasterMeter.MasterFaderPath", AssignerRegularity.TailSignal, 0, 0, "MasterFaderPath").Id);
            dep.AttachPage(activeFont);
            dep.AttachPage(sessionCache);
            dep.AttachPage(new LineQueue("SelectMasterFaderPath", AssignerRegularity.Output).Id);
            dep.AttachPage(queryID);           
        }

        private void BuildFocusMeterFunctionGroup()
        {
            DomainService dep = new DomainService("FocusMeterDisplayFunctions", AssignerRegularity.Output);
            dep.AttachPage(new OutlineList("MasterMeter.FocusFaderPath", AssignerRegularity.TailSignal, 0, 0, "FocusFaderPath").Id);
            dep.AttachPage(activeFont);
            dep.AttachPage(sessionCache);
            dep.AttachPage(new PluginCollection("SelectFocusFaderPath", AssignerRegularity.Output).Id);
            dep.AttachPage(queryID);           
        }
    }

    public static class DatabaseSerializer
    {
        /// <summary>
        /// Called once from AppStartup, before the main window is created, so the groups exist when
        /// the window makes its first assignments.
        /// </summary>
        public static void DeployCommand()
        {
            new MetersDisplayGroupConfig().AttachRegistry();
        }
    }
}
