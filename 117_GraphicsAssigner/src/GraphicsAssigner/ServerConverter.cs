/*
 * Keeps a control group showing the function group that matches the tile being followed. All
 * instances are registered in a static list, and a static map records the function selected for
 * each tile. FindDockingPane picks either the default group or a SelectedFunction group for the
 * followed tile's recorded selection. It runs when an instance is created, when DisableNode
 * records a selection and when the capabilities model changes. The pick is stored in a shared
 * struct, and a background worker, woken by an auto-reset event, copies it onto the control
 * group's pane site through ToolbarStack.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using AssignerGroups;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.ConnectivityDiscovery;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class ServerConverter
    {
    #region Fields

        private static readonly SeverityTraceSource ChangeItem =
            new SeverityTraceSource("StripEncoderLabelGroupAssigner", true);

        private static readonly List<ServerConverter> CreateXmlFiles = new List<ServerConverter>();
        /// <summary>
        /// Guards both the instance list and the tile map.
        /// </summary>
        private static readonly object CreateMsmFiles = new object();
        /// <summary>
        /// A later selection for the same tile overwrites the earlier one.
        /// </summary>
        private static readonly Dictionary<int, int> CreatedCategories = new Dictionary<int, int>();

        private readonly AutoResetEvent _autoResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Shown whenever no followed tile or no recorded selection applies.
        /// </summary>
        private readonly FunctionGroupId _displayedCategory;
        private readonly PaneSite _firstControlProviderPaneSite;
        private readonly string _functionName;
        private readonly object _lockMetadata = new object();
        private PluginSet _metadata;
        private FunctionGroupId _srcFunctionId;
    #endregion

    #region Constructor

        /// <summary>
        ///     Initialises a new instance of the <see cref="ServerConverter" /> class.
        /// </summary>
        /// <param name="controlGroupId">The control group identifier.</param>
        /// <param name="functionName">Name of the function.</param>
        /// <param name="srcFunctionId">The source function identifier.</param>
        /// <exception cref="System.ArgumentException">
        ///     Thrown when the control group cannot be found.
        /// </exception>
        public ServerConverter(ControlGroupId controlGroupId, string functionName, FunctionGroupId srcFunctionId)
        {
            _firstControlProviderPaneSite = Singleton<ToolbarStack>.Instance.ProcessQueue(controlGroupId);
            // Thrown before the worker starts or the instance is registered or subscribed.
            if (_firstControlProviderPaneSite == null)
            {
                ChangeItem.TraceEvent(TraceEventType.Error, 0, "Cannot find control group {0}", controlGroupId);
                throw new ArgumentException("StripEncoderLabelGroupAssigner: Cannot find control group " +
                                            controlGroupId);
            }

            _functionName = functionName;
            _displayedCategory = srcFunctionId;
            var thread = new Thread(UnregisterProcess)
            {
                IsBackground = true,
                Name = string.Format("StripEncoderLabelGroupAssigner {0} Assign Thread", controlGroupId)
            };

            ControlProviderPaneSite.DisconnectServer(thread);
            thread.Start();
            SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.ValueChanged += ChangeMethod;

            lock (CreateMsmFiles)
            {
                CreateXmlFiles.Add(this);
            }

            // Pushes the first pick at once rather than waiting for a selection or model change.
            FindDockingPane();
        }
    #endregion

    #region Static Methods

        /// <summary>
        ///     Records the selected function for a tile and refreshes all assigners.
        /// </summary>
        /// <param name="tileId">The tile identifier.</param>
        /// <param name="selectedFunctionId">The selected function identifier.</param>
        public static void DisableNode(int tileId, int selectedFunctionId)
        {
            // FindDockingPane takes this lock again; a C# lock is re-entrant on the same thread,
            // so the nested lock does not deadlock.
            lock (CreateMsmFiles)
            {
                CreatedCategories[tileId] = selectedFunctionId;

                foreach (var allActiveCategoriesAssigner in CreateXmlFiles)
                {
                    allActiveCategoriesAssigner.FindDockingPane();
                }
            }
        }
    #endregion

        private void ChangeMethod(object sender, EventArgs eventArgs)
        {
            FindDockingPane();
        }

        private void FindDockingPane()
        {
            var functionGroupId = _displayedCategory;
            // When no tile is followed, the default group is used.
            var tileId = ConsoleHardwareConfigStore.GetCurrentFollowDetailTileId();
            if (tileId.HasValue)
            {
                int selectedFunctionId;
                lock (CreateMsmFiles)
                {
                    // Example: if followed tile 4 has selection 7 recorded, the group becomes
                    // (_functionName, SelectedFunction, 7, 0).
                    if (CreatedCategories.TryGetValue(tileId.Value, out selectedFunctionId))
                    {
                        functionGroupId = new FunctionGroupId(_functionName, AssignerRegularity.SelectedFunction,
                                                              selectedFunctionId, 0);
                    }
                }
            }

            _srcFunctionId = functionGroupId;
            CleanTextFile();
        }

        private void CleanTextFile()
        {
            lock (_lockMetadata)
            {
                _metadata.ReceivedFunctionGroupId = _srcFunctionId;
            }

            _autoResetEvent.Set();
        }

        private void UnregisterProcess()
        {
            ControlProviderPaneSite.DisconnectServer();
            var sendColourFunctionCommand = new PluginSet();

            // Several picks made before the worker wakes collapse into one pass that applies only
            // the latest.
            while (_autoResetEvent.WaitOne())
            {
                try
                {
                    lock (_lockMetadata)
                    {
                        // Copying under the lock lets CopyCommand run outside it.
                        sendColourFunctionCommand.RebuildNode(_metadata);
                    }

                    var functionGroupId = sendColourFunctionCommand.ReceivedFunctionGroupId;
                    if (functionGroupId != null)
                    {
                        Singleton<ToolbarStack>.Instance.CopyCommand(_firstControlProviderPaneSite, functionGroupId);
                    }
                }
                catch (Exception ex)
                {
                    // Logged and ignored so the worker keeps serving later picks.
                    ChangeItem.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }

        #region Nested type: PluginSet

        /// <summary>
        /// Holds the pick shared between the event side and the worker, which keeps its own copy.
        /// </summary>
        private struct PluginSet
        {
            public FunctionGroupId ReceivedFunctionGroupId;

            public void RebuildNode(PluginSet source)
            {
                ReceivedFunctionGroupId = source.ReceivedFunctionGroupId;
            }
        }

        #endregion
    }
}
