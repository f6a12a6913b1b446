/*
 * Switches a control group between function groups using switch controls on the surface. The
 * constructor resolves the group's pane site, starts a background worker and creates one control
 * per entry of the supplied map. Each control is assigned by id and watched for display changes.
 * When a control's LED turns on, its mapped function group is stored into a shared struct and an
 * auto-reset event is signalled. The worker then wakes, copies that struct under its lock and asks
 * ToolbarStack to copy the group onto the pane site.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.ConnectivityDiscovery;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class GroupInvoker
    {
    #region Fields

        private static readonly SeverityTraceSource ChangeItem =
            new SeverityTraceSource("SwitchedGroupAssigner", true);

        /// <summary>
        /// Auto-reset, so several signals before the worker wakes collapse into one pass, which
        /// applies only the most recently stored group.
        /// </summary>
        private readonly AutoResetEvent _autoResetEvent = new AutoResetEvent(false);
        private readonly PaneSite _firstControlProviderPaneSite;
        /// <summary>
        /// Maps each created control to the function group it selects; AttachContext looks up the
        /// sender here.
        /// </summary>
        private readonly Dictionary<EventAssignerControl, FunctionGroupId> _functionIdToIntents =
            new Dictionary<EventAssignerControl, FunctionGroupId>();

        private readonly object _lockFunctionId = new object();
        private readonly object _locksMetadata = new object();
        private FunctionGroupId _srcFunctionId;
        /// <summary>
        /// Written by the event side and read by the worker, both under _locksMetadata; being a
        /// struct, the worker takes a copy rather than sharing it.
        /// </summary>
        private DisplayCategory _metadata;
    #endregion

    #region Constructor

        /// <summary>
        ///     Initialises a new instance of the <see cref="GroupInvoker" /> class.
        /// </summary>
        /// <param name="controlGroupName">Name of the control group.</param>
        /// <param name="regular">The control group regularity.</param>
        /// <param name="destIdUnit">The control group unit.</param>
        /// <param name="destIdIndex">The control group index.</param>
        /// <param name="destIdToAssignerIntentsMap">The function id to assigner intents map.</param>
        /// <exception cref="System.ArgumentException">
        ///     Thrown when the control group cannot be found.
        /// </exception>
        public GroupInvoker(string controlGroupName, AssignerRegularity regular, int destIdUnit, int destIdIndex,
                           Dictionary<NetworkFunctionId, FunctionGroupId> destIdToAssignerIntentsMap)
        {
            var controlGroupId = new ControlGroupId(controlGroupName, regular, destIdUnit, destIdIndex);
            _firstControlProviderPaneSite = Singleton<ToolbarStack>.Instance.ProcessQueue(controlGroupId);
            // The exception is thrown before the worker starts or any control is assigned.
            if (_firstControlProviderPaneSite == null)
            {
                ChangeItem.TraceEvent(TraceEventType.Error, 0, "Cannot find control group {0}", controlGroupId);
                throw new ArgumentException("SwitchedGroupAssigner: Cannot find control group " + controlGroupId);
            }

            // The worker loops for the life of the process; marking it background keeps it from
            // holding the process open.
            var thread = new Thread(DisableNode)
            {
                IsBackground = true,
                Name = string.Format("SwitchedGroupAssigner {0} Assign Thread", controlGroupName)
            };

            ControlProviderPaneSite.DisconnectServer(thread);
            // Started before the controls are assigned, so the worker exists before any control
            // can raise a display change.
            thread.Start();

            foreach (var intentToAssigner in destIdToAssignerIntentsMap)
            {
                var intentFunctionId = intentToAssigner.Key;
                // The control's name is the intent's name with "Control" appended, e.g. "RouteIn"
                // becomes "RouteInControl", and it shares the intent's regularity, regular and
                // index.
                var assignerFunctionId = new EventAssignerControl(intentFunctionId.Name + "Control",
                                                                 intentFunctionId.Regularity, intentFunctionId.Regular,
                                                                 intentFunctionId.Index);
                // Dictionary.Add throws if an equal control is already a key.
                _functionIdToIntents.Add(assignerFunctionId, intentToAssigner.Value);
                // Attached before assignment so that no display change raised after assignment is
                // missed.
                assignerFunctionId.DisplayChanged += AttachContext;

                Assigner.TheAssigner.AssignById(assignerFunctionId.Id, AssignerControlLocation.Surface, intentFunctionId,
                                                intentFunctionId.Location);
            }
        }
    #endregion

    #region Event Handlers

        /// <summary>
        /// Only an LED turning on selects a group; LED values with any other status are ignored
        /// silently, while non-LED values and unknown senders are logged as errors.
        /// </summary>
        private void AttachContext(object sender, ValueEventArgs e)
        {
            var valueEventArgs = e as LedValueEventArgs;
            if (valueEventArgs != null)
            {
                if (valueEventArgs.LedStatus == LedStatus.On)
                {
                    var buttonControl = sender as EventAssignerControl;
                    if (buttonControl != null)
                    {
                        FunctionGroupId functionId;
                        if (_functionIdToIntents.TryGetValue(buttonControl, out functionId))
                        {
                            lock (_lockFunctionId)
                            {
                                _srcFunctionId = functionId;
                            }

                            CloseConfig();
                        }
                        else
                        {
                            ChangeItem.TraceEvent(TraceEventType.Error, 0,
                                                   "Received switch control input from unregistered control {0}",
                                                   buttonControl);
                        }
                    }
                    else
                    {
                        ChangeItem.TraceEvent(TraceEventType.Error, 0,
                                               "Received switch control input from unknown control type: {0}",
                                               sender.GetType());
                    }
                }
            }
            else
            {
                ChangeItem.TraceEvent(TraceEventType.Error, 0, "Received unsupported switch control input type: {0}",
                                       e.GetType());
            }
        }
    #endregion

        private void CloseConfig()
        {
            lock (_locksMetadata)
            {
                _metadata.ReceivedFunctionGroupId = _srcFunctionId;
            }

            _autoResetEvent.Set();
        }

        private void DisableNode()
        {
            ControlProviderPaneSite.DisconnectServer();
            var sendColourFunctionCommand = new DisplayCategory();
            // WaitOne without a timeout blocks until signalled and returns true, so this loop
            // never ends on its own.
            while (_autoResetEvent.WaitOne())
            {
                try
                {
                    lock (_locksMetadata)
                    {
                        // Copying under the lock lets CopyCommand run without holding it, so
                        // handlers can store a newer group meanwhile.
                        sendColourFunctionCommand.RebuildNode(_metadata);
                    }

                    var functionGroupId = sendColourFunctionCommand.ReceivedFunctionGroupId;
                    // A null group, as in the initial struct, causes no copy.
                    if (functionGroupId != null)
                    {
                        Singleton<ToolbarStack>.Instance.CopyCommand(_firstControlProviderPaneSite, functionGroupId);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and the loop keeps waiting, so one failed copy does
                    // not stop later switches.
                    ChangeItem.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }

    #region Nested type: DisplayCategory

        private struct DisplayCategory
        {
            public FunctionGroupId ReceivedFunctionGroupId;

            public void RebuildNode(DisplayCategory source)
            {
                ReceivedFunctionGroupId = source.ReceivedFunctionGroupId;
            }
        }
    #endregion
    }
}
