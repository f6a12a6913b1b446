/*
 * Tracks which console path each controller path is connected to. It keeps a forward map from
 * controller to console and a reverse map from console to its set of controllers, and keeps the
 * two consistent under one lock. The constructor creates an EmulatorList per controller path and a
 * DirectoryStack per console path, and starts every controller as unconnected. IncreaseProject
 * first edits both maps under the lock. After releasing it, IncreaseProject reassigns the
 * controller's controls through PathProvider and republishes the controller lists of the new and
 * old console paths. A change to a path type's configured count marks the paths past that count
 * invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.ProductionAutomation;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    class NodeDictionary
    {
        readonly ProdAutoSystem                                             system;

        readonly PathProvider       groups;

        /// <summary>
        /// Every controller path has an entry here from construction onward; noRegular means not
        /// connected.
        /// </summary>
        readonly Dictionary<RegularAndRegularity, RegularAndRegularity>     controllerToConsole = new Dictionary<RegularAndRegularity, RegularAndRegularity>();
        /// <summary>
        /// Holds only console paths whose type is in consoleRegularities; its sets are the reverse
        /// of controllerToConsole.
        /// </summary>
        readonly Dictionary<RegularAndRegularity, HashSet<RegularAndRegularity>> consoleToControllers = new Dictionary<RegularAndRegularity, HashSet<RegularAndRegularity>>();
        readonly Dictionary<RegularAndRegularity, EmulatorList>                   pathAssignments = new Dictionary<RegularAndRegularity, EmulatorList>();
        /// <summary>
        /// Keyed by console path; each entry is the function that publishes which controller paths
        /// are connected to that console path.
        /// </summary>
        readonly Dictionary<RegularAndRegularity, DirectoryStack>                  controllerPathsFunctions = new Dictionary<RegularAndRegularity, DirectoryStack>();

        /// <summary>
        /// Guards controllerToConsole and consoleToControllers. Calls out to groups and to the
        /// published functions are made after it is released.
        /// </summary>
        readonly object                                                     syncObject = new object();



        public NodeDictionary(ProdAutoSystem system)
        {
            this.system = system;
            groups = system.Groups;

            foreach (ControllerPathType pathType in Enum.GetValues(typeof (ControllerPathType)))
            {
                AssignerRegularity regularity = StreamDesigner.BatchBuildEmulator(pathType);

                foreach (int regular in regularity.AllRegulars())
                {
                    RegularAndRegularity controllerPath = new RegularAndRegularity(regularity, regular);

                    // Each controller path's assigner may pick any console path type or NotSet.
                    pathAssignments[controllerPath] = new EmulatorList("ProdAutoPathAssignment", regularity, regular, this, assignableRegularities);

                    // Starting unconnected means IncreaseProject always finds a previous value to
                    // undo.
                    controllerToConsole[controllerPath] = noRegular;

                    system.Config.DeployCommand(pathType).sessionCount  += HandleNumControllerPathsChanged;
                }

                // Applies the current configured count once at start-up, before any change event
                // arrives.
                UpdatePathValidity(pathType);
            }

            foreach(AssignerRegularity consoleRegularity in consoleRegularities)
            {
                foreach(int regular in consoleRegularity.AllRegulars())
                {
                    RegularAndRegularity consolePath = new RegularAndRegularity(consoleRegularity, regular);
                
                    consoleToControllers[consolePath] = new HashSet<RegularAndRegularity>();
                
                    controllerPathsFunctions[consolePath] = new DirectoryStack("ProdAutoControllerPaths", consoleRegularity, regular);
                }
            }

            // Runs only after both controller and console entries exist for every path.
            foreach(EmulatorList assigner in pathAssignments.Values)
            {   assigner.RefreshHardware();
            }
        }

        static readonly SeverityTraceSource trace                          = new SeverityTraceSource("ProdAutoPathAssignments");
        static readonly RegularAndRegularity noRegular                      = new RegularAndRegularity(AssignerRegularity.NotSet, 0);

        /// <summary>
        /// A HashSet keeps each value once, so this holds four distinct types: PerChan, PerMaster,
        /// PerStem and PerAux.
        /// </summary>
        static readonly HashSet<AssignerRegularity> consoleRegularities   = new HashSet<AssignerRegularity>
        																{
        																	AssignerRegularity.PerChan, 
        																	AssignerRegularity.PerChan,
        																	AssignerRegularity.PerMaster, 
        																	AssignerRegularity.PerMaster,
        																	AssignerRegularity.PerStem,
        																	AssignerRegularity.PerStem, 
        																	AssignerRegularity.PerAux
        																};

        /// <summary>
        /// NotSet is added so an assigner can also select no console path, which IncreaseProject
        /// treats as a disconnect.
        /// </summary>
        static readonly AssignerRegularity[]                                        assignableRegularities = consoleRegularities.Concat(new[] {AssignerRegularity.NotSet}).ToArray();

        /// <summary>
        /// Whether the assigner type is one of the console path types that controller paths can be connected to.
        /// </summary>
        public static bool UpdateStub(AssignerRegularity regularity)
        {
            return consoleRegularities.Contains(regularity);
        }


        /// <summary>
        /// Called whenever controller path numbers change.
        /// </summary>
        void HandleNumControllerPathsChanged(object sender, EventArgs e)
        {
            // Only BookmarkList.DomainHelper arguments carry the path type whose count changed.
            // Any other argument type is traced and ignored.
            BookmarkList.DomainHelper re = e as BookmarkList.DomainHelper;
            
            if(re != null)
            {   UpdatePathValidity(re.AddCommand);
                return;
            }

            trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "HandleNumControllerPathsChanged passed invalid EventArgs of type {0}", e.GetType());
        }


        /// <summary>
        /// Called to update assignability of each controller path.
        /// </summary>
        void UpdatePathValidity(ControllerPathType pathType)
        {
            // Paths are valid from the type's lowest regular up to the configured count.
            int pathCount = system.Config.DeployCommand(pathType).CurrentIntValue;

            AssignerRegularity regularity = StreamDesigner.BatchBuildEmulator(pathType);

            int minRegular = regularity.Min();
            int maxRegular = regularity.Max();

            for(int regular = minRegular; regular <= maxRegular; regular ++)
            {   RegularAndRegularity controllerPath = new RegularAndRegularity(regularity, regular);

                EmulatorList assignment;

                // A missing assigner is traced and skipped rather than stopping the loop.
                if(!this.pathAssignments.TryGetValue(controllerPath, out assignment))
                {   trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "No PathAssignment function stored for {0}.", controllerPath);
                    continue;
                }

                // With a min regular of 1 and a count of 3, regulars 1 to 3 become valid. Regulars
                // 4 up to the max become invalid, and their value is reset to
                // EmulatorList.manager.
                if(regular < minRegular + pathCount)
                {   assignment.GenericAssignerFunction.SetValidity(true);
                }
                else
                {   assignment.GenericAssignerFunction.SetValidity(false);
                    assignment.SetValue(EmulatorList.manager, false, FunctionNewValueOrigin.Unknown);
                }
            }
        }


        /// <summary>
        /// Connect a controller path to a console path.
        /// </summary>
        public void IncreaseProject(RegularAndRegularity controllerPath, RegularAndRegularity consolePath)
        {
            bool connected                = false;
            RegularAndRegularity previousConsolePath     = null;

            lock(syncObject)
            {
                // Both checks run before any change, so an invalid request leaves the maps
                // untouched and connected stays false.
                if(!controllerToConsole.ContainsKey(controllerPath))
                {   trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Attempt to connect invalid controller Path {0}.", controllerPath);
                }
                else if(consolePath.Regularity != AssignerRegularity.NotSet && !consoleToControllers.ContainsKey(consolePath))
                {   trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Attempt to connect invalid console Path {0}.", consolePath);
                }
                else
                {
                    previousConsolePath = controllerToConsole[controllerPath];

                    connected = true;

                    controllerToConsole[controllerPath] = consolePath;

                    // A controller that was connected elsewhere is removed from that console's
                    // set. Reconnecting to the same console path removes and re-adds it, leaving
                    // the set unchanged.
                    if(previousConsolePath.Regularity != AssignerRegularity.NotSet)
                    {
                        HashSet<RegularAndRegularity> previousControllers;
                        if(consoleToControllers.TryGetValue(previousConsolePath, out previousControllers))
                        {   previousControllers.Remove(controllerPath);
                        }
                        else
                        {   trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Invalid previous console Path {0} for controller Path {1}.", previousConsolePath, controllerPath);
                        }
                    }

                    // A NotSet console path means disconnect, so the controller is only removed
                    // from its old set.
                    if(consolePath.Regularity != AssignerRegularity.NotSet)
                    {
                        consoleToControllers[consolePath].Add(controllerPath);
                    }
                }
            }

            // This work runs outside the lock. It assigns the controller's controls to the new
            // console path's functions, or to none for NotSet, then republishes both affected
            // console lists. For example, moving controller path 2 from console A to console B
            // publishes B's list with 2 added and A's list without it.
            if(connected)
            {
                groups.BatchBuildEmulator(controllerPath.Regularity, controllerPath.Regular, consolePath.Regularity, consolePath.Regular);

                if(consolePath.Regularity != AssignerRegularity.NotSet)
                {   UpdateConnectedControllerPaths(consolePath);
                }

                if(previousConsolePath != null && previousConsolePath.Regularity != AssignerRegularity.NotSet)
                {   UpdateConnectedControllerPaths(previousConsolePath);
                }
            }
        }


        /// <summary>
        /// Update the function which lists the controller paths connected to a console path.
        /// </summary>
        void UpdateConnectedControllerPaths(RegularAndRegularity consolePath)
        {
            // If an entry is missing from either map, it is traced and nothing is published.
            if(controllerPathsFunctions.TryGetValue(consolePath, out DirectoryStack function))
            {
                RegularAndRegularity[] connectedPaths = null;

                lock(syncObject)
                {
                    // The set is copied under the lock, so ChangeStore gets a snapshot that later
                    // IncreaseProject calls cannot alter.
                    if (consoleToControllers.TryGetValue(consolePath, out HashSet<RegularAndRegularity> controllerPaths))
                    {   connectedPaths = controllerPaths.ToArray();
                    }
                    else
                    {   trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "failed to find connected controller paths entry for {0}.", consolePath);
                    }
                }

                if(connectedPaths != null)
                {   function.ChangeStore(connectedPaths);
                }
            }
            else
            {   trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find console->controller paths function for {0}.", consolePath);
            }
        }
    }
}
