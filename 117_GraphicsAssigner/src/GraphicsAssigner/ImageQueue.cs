namespace GraphicsAssigner
{
    using System;
    using System.Diagnostics;
    using System.Threading;

    using AssignerGroups;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Class to manage the source and config queues for a particular Overview
    /// </summary>
    public class ImageQueue
    {
        /// <summary>
        /// Severity Trace Source for the assigner.
        /// </summary>
        public static readonly SeverityTraceSource nextPropStore =
            new SeverityTraceSource("OverviewBankGroupAssigner", true);

        /// <summary>
        /// The name of the configuration function to use.
        /// </summary>
        private readonly string configFunction;

        /// <summary>
        /// The blank function group.
        /// </summary>
        private static readonly FunctionGroupId blankFunctionGroup = new FunctionGroupId(
            "BlankOverviewFunctions",
            AssignerRegularity.EmptyFunction,
            0,
            0);

        /// <summary>
        /// Const that tells the assigner what organisation the layers are in.
        /// </summary>
        private static readonly AssignerRegularity layerRegularity = AssignerRegularity.Bin;
        
        /// <summary>
        /// Const that tells the Assigner where to start looking for layers.
        /// </summary>
        private static readonly int firstLayer = 1;

        /// <summary>
        /// Const that indicates the number of layers selectable at a time.
        /// </summary>
        private static readonly int layersPerOverview = 12;
        
        /// <summary>
        /// Const that indicates where the function resides.
        /// </summary>
        private static readonly int functionIndex = 0;

        /// <summary>
        /// Handles a change to a range of layers of the overview.
        /// </summary>
        /// <param name="startIndex">The first changed layer index.</param>
        /// <param name="endIndex">The last changed layer index, or -1 for an open range.</param>
        private void OnLayersChanged(int startIndex, int endIndex)
        {
            // The reassignment is queued only when the changed range overlaps the shown window
            // starting at startLayer; an endIndex of -1 means the range has no upper end.
            if (startIndex <= this.startLayer + ImageQueue.layersPerOverview)
            {
                if (endIndex >= this.startLayer || endIndex == -1)
                {
                    this.QueueAssign();
                }
            }
        }

        /// <summary>
        /// Links up the current control with the Overview.
        /// </summary>
        /// <param name="controlName">
        /// Name of the overview control.
        /// </param>
        /// <returns>
        /// True if control name was changed, false if it was not.
        /// Null if not found.
        /// </returns>
        private bool? SetOverview(string controlName)
        {
            // Returns false when the name is unchanged, null when no overview with that name
            // exists (the old handler is still removed), and true when the handler moves to the
            // new overview.
            if (this.controlName == controlName)
            {
                return false;
            }

            // Remove old handler
            if (this.overview != null)
            {
                this.overview.handlerDisposed -= this.OnLayersChanged;
            }

            this.overview = Singleton<DeviceServerLayout>.Instance.DeployStore(controlName);
            if (this.overview == null)
            {
                return null;
            }

            this.controlName = controlName;

            // Add new handler
            this.overview.handlerDisposed += this.OnLayersChanged;

            return true;
        }

        /// <summary>
        /// Sync object so that only 1 event can be processed at a time.
        /// </summary>
        private readonly object syncLock = new object();

        /// <summary>
        /// The name of the exclusion groups to use.
        /// </summary>
        private readonly string exclusionGroups;

        /// <summary>
        /// The Overview that layer switching should be applied to.
        /// </summary>
        private TeltanexEventArgs overview;
        
        /// <summary>
        /// The name of the current overview control.
        /// </summary>
        private string controlName;

        /// <summary>
        /// The first layer index of the overview.
        /// </summary>
        private int startLayer;

        /// <summary>
        /// Event to signal the background thread that it needs to run.
        /// </summary>
        private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);
        
        /// <summary>
        /// Data for the assign thread.
        /// </summary>
        private ImageQueue.AssignData pendingData;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageQueue"/> class.
        /// </summary>
        /// <param name="configFunction">Name of the configuration function to use for adjusting the positions of the queues.</param>
        /// <param name="exclusionGroups">Name of the exclusion groups containing the functions to use for selecting/highlighting.</param>
        /// <param name="fixedOverviewIndex">Overview index for the overview to be associated with this Assigner.</param>
        /// <param name="usePadding">Flags whether the padded overview should be used.</param>
        public ImageQueue(string configFunction, string exclusionGroups, int fixedOverviewIndex, bool usePadding = false)
        {
            // Store off the parameters
            this.configFunction = configFunction;
            this.exclusionGroups = exclusionGroups;

            // Start up the thread
            Thread assignThread = new Thread(this.AssignThread)
            {
                IsBackground = true,
                Name = string.Format(
                    "OverviewBankGroupAssigner {0} {1} Assign Bank Thread",
                    configFunction,
                    fixedOverviewIndex)
            };

            Utils.ToolbarEventArgsServerLayout.UncheckMethod();
            assignThread.Start();

            // Overview numbers are 1-based; the overview's first layer is (n - 1) * 12, so
            // overview 2 starts at layer 12.
            this.CheckMenuItem(usePadding ? "Overview" : "OverviewNoPadding", fixedOverviewIndex);
        }

        /// <summary>
        /// Assign relevant functions to action changes of input layer source
        /// </summary>
        /// <param name="controlName">Optional argument to specify the name of the Overview to use.</param>
        /// <param name="overviewNum">Optional overview number.</param>
        public void CheckMenuItem(string controlName, int? overviewNum = null)
        {
            // Without an overview number the current start layer is kept, so only the overview
            // name can change.
            var liveLayerValue = overviewNum.HasValue
                                     ? (overviewNum.Value - 1) * ImageQueue.layersPerOverview
                                     : this.startLayer;

            if (controlName == null)
            {
                controlName = this.controlName;
            }

            // Only update if there has been a change to either the name or the num
            bool? overviewChanged = this.SetOverview(controlName);
            if (overviewChanged == true || (overviewChanged == false && liveLayerValue != this.startLayer))
            {
                this.startLayer = liveLayerValue;

                // Send new instruction
                this.QueueAssign();
            }
            else if (!overviewChanged.HasValue)
            {
                ImageQueue.nextPropStore.TraceEvent(TraceEventType.Error, 0, "Cannot find {0} layer - ensure that LayerManager has been initialised.", controlName);
            }
        }

        /// <summary>
        /// Thread that assigns the overview layers.
        /// </summary>
        private void AssignThread()
        {
            Utils.ToolbarEventArgsServerLayout.UncheckMethod();
            ImageQueue.AssignData outs;
            outs = default(AssignData);
            while (this.assignEvent.WaitOne())
            {
                try
                {
                    lock (this.syncLock)
                    {
                        // The snapshot is copied under the lock so that overview and startLayer
                        // always come from the same QueueAssign call.
                        outs.CopyFrom(this.pendingData);
                    }
                    
                    // Start at the current index of the overview
                    int banipc = outs.startLayer;

                    // Assign the layers an I/O pair
                    for (int i = ImageQueue.firstLayer; i <= ImageQueue.layersPerOverview; i++)
                    {
                        var palr = new ControlGroupId(this.configFunction, ImageQueue.layerRegularity, i, ImageQueue.functionIndex);
                        if (outs.overview != null 
                            && outs.overview.DisconnectEditor(banipc, out int srcIoIndex, out AssignerRegularity srcIoType)
                            && srcIoType != AssignerRegularity.Empty)
                        {
                            var sourceIoId = new FunctionGroupId(this.exclusionGroups, srcIoType, srcIoIndex, 0);
                            Singleton<GroupSite>.Instance.ExtractTreeNode(palr, sourceIoId);
                        }
                        else
                        {
                            // Deselect the layer
                            Singleton<GroupSite>.Instance.ExtractTreeNode(palr, ImageQueue.blankFunctionGroup);
                        }

                        banipc++;
                    }
                }
                catch (Exception ex)
                {
                    ImageQueue.nextPropStore.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }

        /// <summary>
        /// Queues the current overview data for the assign thread.
        /// </summary>
        private void QueueAssign()
        {
            lock (this.syncLock)
            {
                this.pendingData.overview = this.overview;
                this.pendingData.startLayer = this.startLayer;
            }

            // Repeated signals before the thread runs merge into one pass that uses the latest
            // snapshot.
            this.assignEvent.Set();
        }

        /// <summary>
        /// Data handed to the assign thread.
        /// </summary>
        private struct AssignData
        {
            public TeltanexEventArgs overview;
            public int startLayer;

            public void CopyFrom(ImageQueue.AssignData other)
            {
                this.overview = other.overview;
                this.startLayer = other.startLayer;
            }
        }
    }
}
