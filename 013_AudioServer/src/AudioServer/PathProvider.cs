/*
 * Builds and switches the assigner groups that tie a controller path's controls to a console
 * path's functions. The constructor makes control groups for every controller path, each an outer
 * group wrapping a nested group of four controls. Function groups are made later, one per console
 * path, through QuoteActivity. Each is an outer group plus one nested group per fader type, with
 * one nested group placed in the outer group under the name Fader. DisposeStream swaps which
 * nested group sits under that name. BatchBuildEmulator assigns a controller's control group to a
 * console path's outer function group, or to no functions.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.AudioServer.ProductionAutomation;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    class PathProvider
    {
        // Name of the nested function group which is swapped according to the fader type.
        private const string activeGroupName = "Fader";

        // Control groups for each controller path.
        readonly Dictionary<AssignerRegularity, Dictionary<int, ControlGroup>>    controlGroups = new Dictionary<AssignerRegularity, Dictionary<int, ControlGroup>>();

        // Protects the function groups.
        readonly object syncObject = new object();

        // Outer function group of a console path together with the nested group for each fader type.
        private struct GroupService
        {
            public FunctionGroup OuterFunctionGroup { get; set; }
            /// <summary>
            /// This dictionary is a reference, so groups added to it after the struct is stored are
            /// still seen through the stored copy.
            /// </summary>
            public  Dictionary<PathFaderType, FunctionGroup> InnerFunctionGroups { get; set; }
        }

        /// <summary>
        /// Keyed by console path type and then by regular. An entry exists only once QuoteActivity
        /// has been called for that path.
        /// </summary>
        readonly Dictionary<AssignerRegularity, Dictionary<int, GroupService>> functionGroups = new Dictionary<AssignerRegularity, Dictionary<int, GroupService>>();


        /// <summary>
        /// Constructor.
        /// </summary>
        public PathProvider()
        {
            CreateControlGroups();
        }

        static readonly SeverityTraceSource trace = new SeverityTraceSource("ProdAutoGroups");

        /// <summary>
        /// Allocate and initialise the control (assigner) groups.
        /// </summary>
        private void CreateControlGroups()
        {
            // Each controller path type maps through StreamDesigner.BatchBuildEmulator to an
            // assigner type, and the groups for all of its regulars are keyed under that type.
            foreach(ControllerPathType pathType in Enum.GetValues(typeof(ControllerPathType)))
            {
                AssignerRegularity regularity = StreamDesigner.BatchBuildEmulator(pathType);

                Dictionary<int, ControlGroup> groups = new Dictionary<int, ControlGroup>();

                this.controlGroups[regularity] = groups;

                // Every controller path gets its own outer group holding a nested group with four
                // controls: name, fader, mute and PFL, in that order.
                foreach(int regular in regularity.AllRegulars())
                {
                    ControlGroup outerGroup = new ControlGroup("ProdAutoControls", regularity, regular, 0);
                    ControlGroup innerGroup = new ControlGroup("ProdAutoControls.Nested", regularity, regular, 0);

                    outerGroup.AddControlGroup(innerGroup);

                    innerGroup.AddControl("ProdAutoPathName");
                    innerGroup.AddControl("ProdAutoFader");
                    innerGroup.AddControl("ProdAutoMute");
                    innerGroup.AddControl("ProdAutoPfl");

                    groups[regular] = outerGroup;
                }
            }
        }


        /// <summary>
        /// Allocate and initialise the function (assigner) groups.
        /// </summary>
        public void QuoteActivity(AssignerRegularity regularity, int regular, PathFaderType[] faderTypes)
        {
            // A missing per-type dictionary is created on first use, so console path types need no
            // separate setup.
            lock(this.syncObject)
            {
                Dictionary<int, GroupService> regularGroups;
                if(!this.functionGroups.TryGetValue(regularity, out regularGroups))
                {
                    regularGroups = new Dictionary<int, GroupService>();
    					
                    this.functionGroups[regularity]= regularGroups;
                }

                // A second call for the same path is traced and ignored, and the first set of
                // groups is kept.
                if (regularGroups.ContainsKey(regular))
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Attempt to add duplicate function groups for {0} {1}.", regularity, regular);
                    return;
                }

                FunctionGroup outerGroup = new FunctionGroup("ProdAutoFunctions", regularity, regular, 0);
                Dictionary<PathFaderType, FunctionGroup> innerGroups = new Dictionary<PathFaderType, FunctionGroup>();

                GroupService groupService = new GroupService 
									{
										OuterFunctionGroup = outerGroup, 
										InnerFunctionGroups = innerGroups
									};

                // The struct is stored before the loop fills innerGroups; this works because the
                // stored copy shares the same dictionary.
                regularGroups[regular] = groupService;

                // Nested groups are named after their fader type, for example
                // ProdAutoFunctions.PrimaryFader.
                for (int index = 0; index < faderTypes.Length; index ++)
                {
                    PathFaderType faderType = faderTypes[index];
                    FunctionGroup innerGroup = new FunctionGroup("ProdAutoFunctions." + faderType.ToString(), regularity, regular, 0);

                    innerGroups[faderType] = innerGroup;

                    // Only the first fader type in the array starts out active. With an empty
                    // array, the outer group gets no nested group under Fader.
                    if (index == 0)
                        outerGroup.AddFunctionGroup(innerGroup, activeGroupName);

                    // Each nested group gets four entries, the same count as the four controls in
                    // each nested control group. The None type uses NoFunctionId for all four.
                    if (faderType == PathFaderType.None)
                    {   innerGroup.AddFunction(GroupBuilder.NoFunctionId);
                        innerGroup.AddFunction(GroupBuilder.NoFunctionId);
                        innerGroup.AddFunction(GroupBuilder.NoFunctionId);
                        innerGroup.AddFunction(GroupBuilder.NoFunctionId);
                    }
                    else if (faderType == PathFaderType.PrimaryFader || faderType == PathFaderType.SecondaryFader)
                    {
                        innerGroup.AddFunction("PathLabel", location: AssignerFunctionLocation.AudioServer);
                        // PrimaryFader and SecondaryFader differ only in the gain function,
                        // FaderGain or FaderGain2.
                        innerGroup.AddFunction(faderType == PathFaderType.PrimaryFader ? "FaderGain" : "FaderGain2", location: AssignerFunctionLocation.AudioServer);
                        innerGroup.AddFunction("FaderMute", location: AssignerFunctionLocation.AudioServer);
                        innerGroup.AddFunction("PFL", location: AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        // An unsupported type still leaves an empty nested group stored, and that
                        // group is active if its type came first.
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AddFunctionGroup: Unsupported fader type {0}.", faderType);
                    }
                }
            }
        }


        /// <summary>
        /// Make the nested function group of the given fader type the active one for a console path.
        /// </summary>
        public void DisposeStream(AssignerRegularity regularity, int regular, PathFaderType faderType)
        {
            FunctionGroup outerFunctionGroup=null;
            FunctionGroup innerFunctionGroup = null;

            // Lookups happen under the lock. The swap itself runs after the lock is released, and
            // only when both the outer group and the nested group for faderType were found.
            lock(this.syncObject)
            {
                Dictionary<int, GroupService> regularGroups;
                GroupService groupService;

                if(!functionGroups.TryGetValue(regularity, out regularGroups))
                {   trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ApplyFaderType failed to find groups for {0}.", regularity);
                }
                else if(!regularGroups.TryGetValue(regular, out groupService))
                {   trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ApplyFaderType failed to find group holder for {0} {1}.", regularity, regular);
                }
                else
                {
                    outerFunctionGroup = groupService.OuterFunctionGroup;

                    // A fader type that was not passed to QuoteActivity for this path is traced,
                    // and no swap happens.
                    if (!groupService.InnerFunctionGroups.TryGetValue(faderType, out innerFunctionGroup))
                    {
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ApplyFaderType failed to find group to swap for {0} within {1} {2}.", faderType, regularity, regular);
                    }
                }
            }

            if(outerFunctionGroup != null && innerFunctionGroup != null)
            {
                // Swapping by name puts the chosen nested group in place of whatever group is
                // under Fader.
                outerFunctionGroup.Swap(activeGroupName, innerFunctionGroup);
            }
        }


        /// <summary>
        /// Assign the controls of a controller path to the functions of a console path, or to no functions.
        /// </summary>
        public void BatchBuildEmulator(AssignerRegularity controllerRegularity, int controllerRegular, AssignerRegularity consoleRegularity, int consoleRegular)
        {
            // controlGroups is written only by the constructor, so these lookups take no lock.
            ControlGroup controlGroup = null;
            Dictionary<int, ControlGroup> regularGroups;

            // Intentionally set the path type to none if anything we already have is wrong.  That will be fairly fatal but will show up.
            if (!this.controlGroups.TryGetValue(controllerRegularity, out regularGroups))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AssignPath failed to find controller groups for {0}.", controllerRegularity);
            }
            else if (!regularGroups.TryGetValue(controllerRegular, out controlGroup))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AssignPath failed to find controller group for {0} {1}.", controllerRegularity, controllerRegular);
            }

            // If the controller path is unknown, nothing is assigned at all.
            if (controlGroup != null)
            {
                FunctionGroup outerFunctionGroup = null;

                lock(this.syncObject)
                {
                    // Two cases leave outerFunctionGroup null: NotSet, or a console path whose
                    // groups QuoteActivity has not built yet. The controls are then assigned to no
                    // functions. QuoteActivity must therefore run for a console path before
                    // controllers are connected to it.
                    if (consoleRegularity != AssignerRegularity.NotSet)
                    {
                        Dictionary<int, GroupService> consoleGroups;
                        GroupService groupService;

                        if (!this.functionGroups.TryGetValue(consoleRegularity, out consoleGroups))
                        {
                            trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AssignPath failed to find function groups for {0}.", consoleRegularity);
                        }
                        else if(!consoleGroups.TryGetValue(consoleRegular, out groupService))
                        {
                            trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AssignPath failed to find function group holder for {0} {1}.", consoleRegularity, consoleRegular);
                        }
                        else
                        {
                            outerFunctionGroup = groupService.OuterFunctionGroup;
                        }
                    }
                }

                if(outerFunctionGroup != null)
                {  Singleton<GroupManager>.Instance.Assign(controlGroup, outerFunctionGroup);
                }
                else
                {  Singleton<GroupManager>.Instance.AssignNoFunctions(controlGroup);
                }
			}
        }
    }
}
