namespace AudioServer
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.AudioServer.Common.AudioUtils;
    using Options;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
    using PRIRORA.UtilsLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Class to enabled paths to be allocated to processing
    /// </summary>
    internal class ConnectionSettings : PRIRORA.AssignerLib.AssignerFunction
    {
        /// <summary>
        /// Tracing for this class.
        /// </summary>
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("BlockActivateAssignerFunction");

        /// <summary>
        /// LED state when available.
        /// </summary>
        private static readonly PRIRORA.NetworkTypes.LedValueEventArgs Available =
            PRIRORA.NetworkTypes.LedValueEventArgs.On;

        /// <summary>
        /// LED state when not available.
        /// </summary>
        private static readonly PRIRORA.NetworkTypes.LedValueEventArgs NotAvailable =
            PRIRORA.NetworkTypes.LedValueEventArgs.Off;

        /// <summary>
        /// The legends of the assigner function.
        /// </summary>
        private static readonly string[] LegendString = new string[] { "Alloc", "Allocate", "Process Allocate" };

        /// <summary>
        /// The console root selection function to get the current Map.
        /// </summary>
        private readonly PathFormatter root;

        /// <summary>
        /// The block type that is to be activated.
        /// </summary>
        private readonly Path.ProcessingBlockType blockType;

        /// <summary>
        /// Used to ensure that we don't exceed the number of processing blocks per console type.
        /// </summary>
        private readonly ConfigLayout blockConfig;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionSettings"/> class.
        /// </summary>
        /// <param name="name">
        /// The name of the AssignerFunction.
        /// </param>
        /// <param name="regularity">
        /// The regularity of the AssignerFunction.
        /// </param>
        /// <param name="colour">
        /// The Colour of the button/settings.
        /// </param>
        /// <param name="column">
        /// The Column in the console button matrix of the Mix button/settings.
        /// </param>
        /// <param name="root">
        /// The console version root to use for validity checking.
        /// </param>
        /// <param name="blockType">
        /// The block type of the button.
        /// </param>
        /// <param name="blockConfig">
        /// The processing block manager.
        /// </param>
        public ConnectionSettings(string name, PRIRORA.NetworkTypes.AssignerRegularity regularity,
            int colour, int column, PathFormatter root, Path.ProcessingBlockType blockType,
            ConfigLayout blockConfig) :
            base(
                name, regularity, colour, column,
                PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch, null,
                PRIRORA.NetworkTypes.InputValidity.InputValid, PRIRORA.NetworkTypes.OutputValidity.OutputValid,
                PRIRORA.NetworkTypes.DisplayUnits.DisplayUnitsUnknown, PRIRORA.NetworkTypes.LedColourType.NotSet, true)
        {
            this.AddLegends(LegendString);
            this.root = root;
            this.blockType = blockType;
            this.blockConfig = blockConfig;

            // A null block config means there is no limit; this function then never listens for
            // changes in availability.
            if (this.blockConfig != null)
            {
                this.blockConfig.AvailableUpdated += this.OnAvailableUpdated;
            }

            this.root.UpdateWindow.FormatChangedEvent += this.OnFormatChanged;

            // Validity and the LED are worked out once here, after both subscriptions are in
            // place, so no later change is missed.
            this.ExitEmulator();
            this.PublishDisk();
        }

        /// <inheritdoc />
        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            // The surface id is kept nullable so it can be passed as is to CopyCondition on each
            // split stub.
            int? surfaceId = (int)e.SurfaceId;
            PRIRORA.NetworkTypes.SwitchValueEventArgs switchValueEventArgs = e as PRIRORA.NetworkTypes.SwitchValueEventArgs;
            bool? outputValue = null;

            if (switchValueEventArgs != null)
            {
                if (switchValueEventArgs.SwitchValue == PRIRORA.NetworkTypes.SwitchEventType.On)
                {
                    outputValue = true;
                }
                else if (switchValueEventArgs.SwitchValue == PRIRORA.NetworkTypes.SwitchEventType.Off)
                {
                    outputValue = false;
                }
                else if (switchValueEventArgs.SwitchValue == PRIRORA.NetworkTypes.SwitchEventType.Press)
                {
                    // Pressed sends the current state of this block type as the requested value,
                    // with no inversion; whether that is a toggle depends on what CheckTextFile
                    // returns.
                    outputValue = this.root.CheckTextFile(this.blockType);
                }
            }

            if (outputValue.HasValue)
            {
                // The linked paths are only updated when this path's own set succeeded; on
                // deactivation SetBlockActive always returns true, so turning a block off always
                // spreads to the linked paths.
                bool allocated = this.SetBlockActive(outputValue.Value);

                if (Options.HasFunctionQuickLinks)
                {
                    // Set relevant processing blocks in QL mode.
                    if (allocated)
                    {
                        // Paths are de-duplicated and ordered by display number, so that when
                        // blocks run out it is the lowest numbered paths that get them. Paths with
                        // no formatter are dropped.
                        var formatters = Singleton<ConditionStream>.Instance.SplitStub
                            .SelectMany(x => x.CopyCondition(surfaceId, this.root.UpdateWindow))
                            .Distinct()
                            .OrderBy(p => PathNumMapViewer.TheViewer.GetDisplayNumber(p.Regularity, p.Regular)) // display number
                            .Select(p => DiskLoader.IncreaseProject.ConnectPath(p.Regularity, p.Regular))
                            .Where(f => f != null);

                        int errorCount = 0;
                        foreach (PathFormatter formatter in formatters)
                        {
                            // Each linked path must have its own function for the same block type;
                            // a missing one is traced but is not counted in errorCount, so it
                            // never shows in the status bar message.
                            ConnectionSettings linkedFunction = formatter.JoinTreeNode(this.blockType);
                            if (linkedFunction != null)
                            {
                                if (!linkedFunction.SetBlockActive(outputValue.Value))
                                {
                                    errorCount++;
                                }
                            }
                            else
                            {
                                Trace.TraceEvent(TraceEventType.Error, 0, "failed to find linked activate function for block type {0}", this.blockType);
                            }
                        }

                        // One warning gathers every failed linked allocation, e.g. 3 failures give
                        // "for 3 Paths" and 1 gives "for 1 Path".
                        if (errorCount > 0)
                        {
                            PRIRORA.StatusBarLib.StatusBar.SendMessage(
                                new PRIRORA.NetworkTypes.WarningMsgEventArgs(
                                    string.Format(
                                        "Failed to allocate {0} processing for {1} Path{2}",
                                        this.blockType.ToDescription(), errorCount, errorCount > 1 ? "s" : string.Empty),
                                        PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Standard));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Activate or deactivate the block type.
        /// </summary>
        /// <param name="v">this.blockType is set to this value</param>
        /// <returns>false if there are no free processing blocks available</returns>
        private bool SetBlockActive(bool v)
        {
            bool okToSet = true;

            // try allocation
            if (v)
            {
                // Only allocation can fail, when no block is free; clearing always counts as
                // success.
                okToSet = this.root.CheckAspect(this.blockType);
            }
            else
            {
                this.root.ClearForm(this.blockType);
            }

            return okToSet;
        }

        /// <summary>
        /// Validate the input/output validity.
        /// </summary>
        public void ExitEmulator()
        {
            bool inputValiditiy;
            bool outputValidity;

            Format cons = this.root.SearchDatabase();

            // With no current format the function is Invalid for input and its output is Ignored.
            if (cons == null)
            {
                inputValiditiy = false;
                outputValidity = false;
            }
            else
            {
                outputValidity = true;

                if (this.blockConfig == null)
                {
                    // no processing block config available -> fine!
                    inputValiditiy = true;
                }
                else if (!this.root.LoadMenuItem)
                {
                    // we are always able to be set false
                    inputValiditiy = true;
                }
                else
                {
                    // Input is only limited while this block type is inactive, in which case the
                    // number of free blocks must cover the format's NumComponents. For example, 4
                    // free blocks and 4 components is valid, while 3 free blocks is invalid.
                    // Turning a block off is always allowed.
                    if (this.root.CheckTextFile(this.blockType))
                    {
                        // If the console supports this number of blocks of this type.
                        inputValiditiy = this.blockConfig.InsertEmulator() >= cons.NumComponents;
                    }
                    else
                    {
                        // we are always able to be set false
                        inputValiditiy = true;
                    }
                }
            }

            this.SetInputValidity(
                inputValiditiy ? PRIRORA.NetworkTypes.InputValidity.InputValid : PRIRORA.NetworkTypes.InputValidity.InputInvalid,
                true);
            this.SetOutputValidity(
                outputValidity ? PRIRORA.NetworkTypes.OutputValidity.OutputValid : PRIRORA.NetworkTypes.OutputValidity.OutputInvalid,
                true);
        }

        /// <summary>
        /// Update display (LED) status to reflect current state of function.
        /// </summary>
        public void PublishDisk()
        {
            bool available = this.root.CheckTextFile(this.blockType);

            // A block type that is already active shows the LED off, and an inactive one shows it
            // on, so the LED lights when the block can still be allocated.
            this.SendToDisplays(available ? NotAvailable : Available);
        }

        /// <summary>
        /// Available blocks updated.
        /// </summary>
        /// <param name="sender">not used.</param>
        /// <param name="e">not used.</param>
        private void OnAvailableUpdated(object sender, System.EventArgs e)
        {
            // Any change in the count of free blocks can flip input validity, so it is worked out
            // again.
            this.ExitEmulator();
        }

        /// <summary>
        ///  FormatChanged Available
        /// </summary>
        /// <param name="formatType">not used.</param>
        private void OnFormatChanged(FormatChangeType formatType)
        {
            this.ExitEmulator();
        }
    }
}
