/*
 * Builds one control group and one function group, each holding one string-regularity entry per
 * slot, with the slot count read once from PageToken.ClearView() during construction. DeleteStub
 * then chooses by system.Config.ChangeVector: it either assigns the controls to the functions
 * through the GroupManager singleton or assigns them to no functions, and traces which it did.
 * Each call reapplies the choice, so it can be called again whenever that setting changes.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerGroups;
using PRIRORA.GenericFunctionLib;
using System.Diagnostics;
using PRIRORA.AudioServer.ProductionAutomation;

namespace AudioServer
{
    /// <summary>
    /// Assignments that allow the Production Automation system to
    /// quick load showfiles.
    /// </summary>
    class FormSerializer
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ProdAutoShowfileLoadAssignments", SourceLevels.Information);

        private readonly int slotCount;
        private readonly ControlGroup controls;
        private readonly FunctionGroup functions;
        private readonly ProdAutoSystem system;

        public FormSerializer(ProdAutoSystem system)
        {
            this.system = system;

            // slotCount must be set before the two Create calls below, because both loops read it;
            // a count of zero or less leaves both groups empty.
            slotCount = PageToken.ClearView();

            controls = CreateControls();

            functions = CreateFunctions();
        }

        private ControlGroup CreateControls()
        {
            ControlGroup group = new ControlGroup("ProdAutoShowfileLoadControls", AssignerRegularity.String, 0, 0);
            for (int i = 0; i < slotCount; i++)
            {
                group.AddControl("ProdAutoShowfileLoad", AssignerRegularity.String, 0, i);
            }
            return group;
        }

        private FunctionGroup CreateFunctions()
        {
            FunctionGroup group = new FunctionGroup("ProdAutoShowfileLoadFunctions", AssignerRegularity.String, 0, 0);
            // Function indices run from 1 to slotCount, while control indices run from 0 to
            // slotCount-1; with 3 slots the controls get 0, 1, 2 and the functions get 1, 2, 3.
            for (int i = 1; i <= slotCount; i++)
            {
                group.AddFunction("ShowfileQuickLoad", AssignerRegularity.String, 0, i);
            }
            return group;
        }

        /// <summary>
        /// Apply or remove assignments depending on whether we're enabled.
        /// </summary>
        public void DeleteStub()
        {
            if (system.Config.ChangeVector)
            {
                Singleton<GroupManager>.Instance.Assign(controls, functions);
                Trace.TraceEvent(TraceEventType.Information, "Enabled Production Automation Control of Showfile Load");
            }
            else
            {
                Singleton<GroupManager>.Instance.AssignNoFunctions(controls);
                Trace.TraceEvent(TraceEventType.Information, "Disabled Production Automation Control of Showfile Load");
            }
        }
    }
}
