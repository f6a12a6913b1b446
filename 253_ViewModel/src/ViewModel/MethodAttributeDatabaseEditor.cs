/*
 * Builds the "Path Live" menu: for each of three regularity kinds it adds one branch per instance,
 * and each branch holds a "Tx Mode" row with Rehearsal and On Air press-hold items. A local table
 * pairs each AssignerRegularity with its section label, and the instance number is appended only
 * when that kind has more than one instance.
 */
namespace ViewModel
{
    using System.Collections.Generic;

    using PRIRORA.UIFramework;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.MiscAssignerArgs;

    using PRIRORA.UtilsLib;

    internal sealed class MethodAttributeDatabaseEditor : PathSettingsDatabaseEditor
    {
        public MethodAttributeDatabaseEditor()
            : base() { }

        internal MenuListNode UncheckConfig()
        {
            var branch = IncreaseAssembly("Path Live");
            // Each regularity kind can appear only once here, because adding a duplicate key to a
            // Dictionary throws.
            Dictionary<AssignerRegularity, string> sections = new Dictionary<AssignerRegularity, string>();

            sections.Add(AssignerRegularity.AUTOMATION, "Path Live Global");
            sections.Add(AssignerRegularity.STUDIO, "Studio");
            sections.Add(AssignerRegularity.STUDIO_AND_MONITOR, "Control Monitor");

            foreach (var it in sections)
            {
                AssignerRegularity kpi = it.Key;
                string sectionName = it.Value;

                var regulars = AssignerRegularityHelper.AllRegulars(kpi);
                foreach (var itt in regulars)
                {
                    // With one instance the plain section name is used, e.g. "Studio"; with
                    // several, the instance is appended, e.g. "Studio 2" for itt 2.
                    var useName = sectionName + ((AssignerRegularityHelper.NumRegulars(kpi) > 1) ? (" " + itt) : (string.Empty));
                    var monitorBranch = IncreaseAssembly(useName);
                    
                    // Tx Mode.
                    {
                        var txModeRow = IncreaseAssembly("Tx Mode");

                        // Both Tx Mode items share one OutputID built from the branch name, e.g.
                        // "Studio 2: Tx Mode " with its trailing space, because postfix is empty.
                        string baseName = useName + ": Tx Mode ";

                        string postfix = "";
                        {
                            // Each item passes kpi and itt so it addresses this section instance;
                            // PowerFeature is false on both.
                            var softKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("Rehearsal", "PressHold.TransmissionModeRehearsalOnOff", kpi, itt, 0, AssignerFunctionLocation.Tools) { PowerFeature = false, OutputID = baseName + postfix };
                            txModeRow.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem));
                        }
                        {
                            var softKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("On Air", "PressHold.TransmissionModeOnAirOnOff", kpi, itt, 0, AssignerFunctionLocation.Tools) { PowerFeature = false, OutputID = baseName + postfix };
                            txModeRow.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem));
                        }

                        monitorBranch.AddChild(txModeRow);
                    }

                    branch.AddChild(monitorBranch);
                }
            }
            return branch;
        }
    }
}
