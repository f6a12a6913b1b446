/*
 * Links a set of per-console showfile-load controls to quick-load functions when production
 * automation is enabled, and detaches them otherwise. The constructor reads the showfile count
 * once and builds one control group and one function group of that size. DisposeStream reads
 * system.Config.QuoteActivity at the moment it is called. It then assigns the controls either to
 * the functions or to no functions.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.ProductionAutomation;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    class DatabaseAttribute
    {
        readonly int                        showfileCount;
        readonly ControlGroup               controlGroup;
        readonly FunctionGroup              functionGroup;

        readonly ProdAutoSystem             system;

        public DatabaseAttribute(ProdAutoSystem system)
        {
            this.system = system;

            // This must be set before the two groups are built, because both loops read it for
            // their bounds.
            showfileCount = StreamDesigner.ReplacePage();

            controlGroup = CreateControlGroup();
            functionGroup = CreateFunctionGroup();
        }


        static readonly SeverityTraceSource trace = new SeverityTraceSource("ProdAutoShowfileLoadAssignments", System.Diagnostics.SourceLevels.Information);

        ControlGroup CreateControlGroup()
        {
            ControlGroup group = new ControlGroup("ProdAutoShowfileLoadControls", AssignerRegularity.PerConsole, 0, 0);

            for(int index = 0; index < this.showfileCount; index ++)
            {   group.AddControl("ProdAutoShowfileLoad", AssignerRegularity.PerConsole, 0, index);
            }

            return group;
        }


        FunctionGroup CreateFunctionGroup()
        {
            FunctionGroup group = new FunctionGroup("ProdAutoShowfileLoadFunctions", AssignerRegularity.PerConsole, 0, 0);

            // Functions are numbered from 1, while controls are numbered from 0. With a count of
            // 3, the controls are 0, 1, 2 and the functions are 1, 2, 3.
            for(int index = 1; index <= this.showfileCount; index ++)
            {   group.AddFunction("ShowfileQuickLoad", AssignerRegularity.PerConsole, 0, index);
            }

            return group;
        }


        public void DisposeStream()
        {
            if(system.Config.QuoteActivity)
            {
                Singleton<GroupManager>.Instance.Assign(controlGroup, functionGroup);
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, "Enabled Production Automation Control of Showfile Load");
            }
            else
            {
                Singleton<GroupManager>.Instance.AssignNoFunctions(controlGroup);
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, "Disabled Production Automation Control of Showfile Load");
            }    
        }
    }
}
