using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.DawControl.Assigner;
using PRIRORA.DisplayUtils;
using PRIRORA.DawControl;

namespace AudioServer
{
    /// <summary>
    /// Processing block to handle DAW Control port/mix assignments (per port).
    /// </summary>
    internal class StubScope : ProcessingBlock
    {
        /// <summary>
        /// UI debug catches this event to put up message box in case the client does a bad DAW configuration.
        /// </summary>
        public event EventHandler colorCount;

        /// <summary>
        /// UI debug catches this event to put up message box in case the client does a bad DAW configuration.
        /// </summary>
        public event EventHandler activeColor;
        
        /// <summary>
        /// UI debug catches this event to put up message box in case the client does a bad DAW configuration.
        /// </summary>
        public event EventHandler firstHandler;

        /// <summary>
        /// The tracesource.
        /// </summary>
        private static readonly SeverityTraceSource sessionHandle = new SeverityTraceSource("DawControlConfigBlock");

        /// <summary>
        /// The function id of the DAW setup function.
        /// </summary>
        public static readonly FunctionId reasonHeader = new FunctionId("MasterDaw", AssignerRegularity.PerMaster, 0, 0);

        /// <summary>
        /// Cache of per-port DAW assignment functions.
        /// </summary>
        private readonly Dictionary<int, ToolbarSet> nextKeywords = new Dictionary<int, ToolbarSet>();

        /// <summary>
        /// Generate entire DAW initialization on port map.
        /// </summary>
        /// <param name="activeSession">DAW communications object.</param>
        public StubScope(DawControlManager activeSession)
            // Note, belong in parent PBH.
            : base(AssignerRegularity.PerMaster, 0, AutoSection.DawControl, ColourConstants.DawControlSetupColour, true, false)
        {
            // Must be assigned before the port loop, because SortDatabase uses it later through
            // the port functions.
            uriPosition = activeSession;
            // Must be set before DeployStream runs at the end of the constructor, since the
            // numbering is written into this mapping.
            nameList = ProcessProvider.CheckComponent.CleanAspect(AssignerRegularity.PerDawChan);

            // First the chan DAW assignment function, i.e. the initial function
            StoreFunction(new LineSerializer(
                reasonHeader),
                LedColourType.NotSet);

            // Save the port assignment functions and register them.
            foreach (int activeColor in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerDawControlMidiPort))
            {
                // The port number serves both as the index and as the initial value, so port n
                // starts out assigned to DAW n.
                ToolbarSet currentIntValue = new ToolbarSet("PortDawAssignment", AssignerRegularity.PerDawControlMidiPort, activeColor, 0, activeColor, this);
                StoreFunction(currentIntValue);

                // Cache it.
                nextKeywords[activeColor] = currentIntValue;
            }

            // First port functions - per DAW instead of per chan because a DAW has multiple ports.
            foreach (int lastColor in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerControlledDaw))
            {
                // Both first-port caches are seeded with null for every DAW, so later indexer
                // reads in ExitDirectory and ReplaceCondition find an entry for each valid DAW.
                lock (filterMap)
                {
                    // Initialise to value not defined with the function
                    versionInstance[lastColor] = null;
                }
                lock (windowToken)
                {
                    // Initialise to value not defined with the function
                    urlDisposed[lastColor] = null;
                }

                // Create function. Single instance, not assigned.
                ReadonlyNullableIntAssignerFunction firstPath = new ReadonlyNullableIntAssignerFunction("FirstPort", AssignerRegularity.PerControlledDaw, lastColor, 0, null, LedColourType.NotSet);
                // Must be in categoryDisposed before ExitDirectory runs, because ExitDirectory
                // sends changed first ports through it.
                StoreAssignerFunction(firstPath);

                // Cache it
                categoryDisposed[lastColor] = firstPath;

                // The DAW number serves both as the index and as the owner value, so QuoteIcon is
                // told which DAW's type changed.
                FileService connectIcon = new FileService("DawType", AssignerRegularity.PerControlledDaw, lastColor, 0, lastColor, this);
                StoreFunction(connectIcon);
                parentName[lastColor] = connectIcon;

                // Always create the switches for the DAW Control types.
                new EnumToSwitch<DawType>("DawType", AssignerRegularity.PerControlledDaw, lastColor, 0, "DawTypeHui", new string[] { "HUI", "DAW Control HUI" }, DawType.Hui, AssignerFunctionLocation.Here, ColourConstants.DawControlHuiColour, null, true);
                // The HUI and MCU switches are built the same way, differing only in enum value,
                // names and colour.
                new EnumToSwitch<DawType>("DawType", AssignerRegularity.PerControlledDaw, lastColor, 0, "DawTypeMcu", new string[] { "MCU", "DAW Control MCU" }, DawType.McuLogicPro, AssignerFunctionLocation.Here, ColourConstants.DawControlMcuColour, null, true);
            }

            // Propagate pffset to ports
            DeployStream();
        }

        /// <summary>
        /// Call to UI is held in a separate function to permit inheritance. The parameter is distinct from
        /// console number (see function).
        /// </summary>
        /// <param name="activeSession">
        /// [IN] The port, only if the the port function is being changed.
        /// (some may be because the type has changed and the DAW may have specified
        /// pffsets for all ports).
        /// </param>
        private void IncreaseDisk(int activeSession)
        {
            // The event is raised only when a handler is attached; otherwise nothing happens.
            colorCount?.Invoke(this, new DawPortEventArgs(activeSession));
        }

        /// <summary>
        /// See <see cref="IncreaseDisk"/>.
        /// </summary>
        /// <param name="activeSession">
        /// [IN] The port, only if the the port function is being changed.
        /// (some may be because the type has changed and the DAW may have specified
        /// pffsets for all ports).
        /// </param>
        private void SplitMemory(int activeSession)
        {
            activeColor?.Invoke(this, new DawPortEventArgs(activeSession));
        }

        /// <summary>
        /// See <see cref="IncreaseDisk"/>.
        /// </summary>
        /// <param name="activeSession">
        /// [IN] The DAW (1..NUM_DAW).
        /// </param>
        private void IncreasePage(int activeSession)
        {
            firstHandler?.Invoke(this, new DawNumEventArgs(activeSession));
        }

        /// <summary>
        /// Internal wrapper to assign a DAW type and set everything to be consistent.
        /// </summary>
        /// <param name="activeSession">[IN] The DAW port number.</param>
        private void SortDatabase(int activeSession)
        {
            // The type is first cleared to None and the UI told, so the DAW control is reset
            // before the new type is applied.
            uriPosition.SetPortDawType(activeSession, DawType.None, true);
            IncreaseDisk(activeSession);

            int currentIntValue = nextKeywords[activeSession].CurrentIntValue;
            // A port whose value is not a valid DAW number gets DawType.None. Otherwise it takes
            // the type chosen on the DAW's type function.
            DawType getSelection = ToolbarSet.UnregisterGroup(currentIntValue) ? parentName[currentIntValue].CurrentEnumValue.EnumValue : DawType.None;

            // Set the candidate value
            uriPosition.SetPortDawType(activeSession, getSelection, true);
        }

        /// <summary>
        /// Respond to changing assignment to chan DAW assignment functions and set up the DAW.
        /// </summary>
        public void PublishFunction(int activeSession)
        {
            // The argument must be a PortMap value, because it is used directly as a port key.
            PriroraAssert.Assert(activeSession >= AssignerRegularityHelper.Min(AssignerRegularity.PerDawControlMidiPort) &&
                          activeSession <= AssignerRegularityHelper.Max(AssignerRegularity.PerDawControlMidiPort));

            // Channels are renumbered before first ports are recomputed and before the DAW type is
            // reapplied, so those steps see the new assignment.
            DeployStream();
            var getClosure = ExitDirectory();

            // The DAW type is applied to the changed port before the UI gets the port and DAW
            // events.
            SortDatabase(activeSession);
            SplitMemory(activeSession);

            // Inform UI if there's been a bad config.
            foreach (int chan in getClosure)
            {
                IncreasePage(chan);
            }
        }

        /// <summary>
        /// Respond to changing DAW port reference number (i.e. assigned DAW).
        /// </summary>
        public void QuoteIcon(int activeSession)
        {
            PriroraAssert.Assert(activeSession >= AssignerRegularityHelper.Min(AssignerRegularity.PerControlledDaw) &&
                          activeSession <= AssignerRegularityHelper.Max(AssignerRegularity.PerControlledDaw));

            // The port functions are setting active ports, not this regular.
            // It's a special case of the port being changed.
            foreach (int activeColour in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerDawControlMidiPort))
            {
                // Every port currently assigned to the changed DAW is re-applied, so a DAW with
                // several ports updates all of them.
                if (nextKeywords[activeColour].CurrentIntValue == activeSession)
                {
                    SortDatabase(activeColour);
                }
            }
        }

        #region Getters

        /// <summary>
        /// Get the mix number for the given regular (console per DAW values).
        /// Actually, we produce the offset. Caller must add num layers * 24 to determine actual
        /// number (such as for control word).
        /// </summary>
        /// <param name="activeSession">Console number per DAW regular.</param>
        /// <param name="parentLock">Console per DAW number.</param>
        /// <param name="optionsCache">Console per DAW chan.</param>
        /// <returns>True if found, else false.</returns>
        public bool FormatBuilder(int activeSession, out int parentLock, out int optionsCache)
        {
            // Validity of this parameter is implied by above checks.
            PriroraAssert.Assert(activeSession >= AssignerRegularityHelper.Min(AssignerRegularity.PerDawChan) &&
                           activeSession <= AssignerRegularityHelper.Max(AssignerRegularity.PerDawChan));

            bool closureSolution = false;
            // Stays 1 unless a channel offset is actually found. The out DAW number is 0 when the
            // port has no valid DAW.
            optionsCache = 1;

            // Caller messing up?
            int buildCategory = DawPortChanMapping.GetPortNum(AssignerRegularity.PerDawChan, activeSession);

            // Get DAW number.
            if (ResolveSolution(buildCategory, out parentLock))
            {
                var getInteractive = nameList.Map;

                // Get entries for first port (assume it will apply to all ports).
                // Also assume MCU or MCUPro, though it could calculate for other models.
                if (activeSession >= 0 && activeSession < getInteractive.Count)
                {
                    int callIcon = getInteractive[activeSession];

                    // This can happen due to management being mathematical rather than
                    // actually calculating positions.
                    if (callIcon != -1)
                    {
                        lock (filterMap)
                        {
                            // A null first number means no port currently uses this DAW, so no
                            // channel can be derived.
                            if (versionInstance.TryGetValue(parentLock, out var reallocationContainer) && reallocationContainer != null)
                            {
                                // The channel is counted from 1 within the DAW. For example,
                                // console number 27 with the DAW's first number 25 gives channel
                                // 3.
                                optionsCache = callIcon - reallocationContainer.Value + 1;
                                closureSolution = true;
                            }
                            else
                            {
                                sessionHandle.TraceEvent(TraceEventType.Error, 0, "GetChanAssignedDawNumAndDawChan: Failed to find first display number for DAW {0}.", parentLock);
                            }
                        }
                    }
                    else
                    {
                        sessionHandle.TraceEvent(TraceEventType.Error, 0, "GetChanAssignedDawNumAndDawChan: failed to find display number for regular {0}.", activeSession);
                    }
                }
                else
                {
                    sessionHandle.TraceEvent(TraceEventType.Error, 0, "GetChanAssignedDawNumAndDawChan: invalid consolePerDawChanRegular {0}.", activeSession);
                }
            }

            return closureSolution;
        }

        // Lock for the first console number of each DAW
        private readonly object filterMap = new Object();

        // Cache of the first console number assigned on each DAW
        private readonly Dictionary<int, int?> versionInstance = new Dictionary<int, int?>();

        public bool ResolveSolution(int activeSession, out int parentLock)
        {
            // If this isn't true first find the port that is useing this DAW
            PriroraAssert.Assert(activeSession >= AssignerRegularityHelper.Min(AssignerRegularity.PerDawControlMidiPort) &&
                          activeSession <= AssignerRegularityHelper.Max(AssignerRegularity.PerDawControlMidiPort));

            // Set up defaults in case anything goes wrong
            parentLock = 0;
            bool closureSolution = false;

            // A port key that is not in the cache is traced and leaves the defaults: 0 and false.
            if (nextKeywords.TryGetValue(activeSession, out ToolbarSet currentIntValue))
            {
                int getSelection = currentIntValue.CurrentIntValue;
                // Only values that SearchEmulator accepts count as an assigned DAW.
                if (ToolbarSet.UnregisterGroup(getSelection))
                {
                    parentLock = getSelection;
                    closureSolution = true;
                }
            }
            else
            {
                sessionHandle.TraceEvent(TraceEventType.Error, 0, "GetPortDawNumber: Failed to find DAW assignment function for port {0}.", activeSession);
            }

            return closureSolution;
        }

        /// <summary>
        /// Get the ports attached to a DAW.
        /// </summary>
        /// <param name="activeSession">[IN] The DAW (1...MAX_DAW).</param>
        /// <returns>The ports.</returns>
        public IReadOnlyList<int> DeployAspect(int activeSession)
        {
            // Ports come back in dictionary enumeration order, which is not guaranteed to be
            // sorted.
            List<int> secure_resource = new List<int>();
            foreach (var readNumber in nextKeywords)
            {
                int callSolution = readNumber.Key;
                if (readNumber.Value.CurrentIntValue == activeSession)
                {
                    secure_resource.Add(callSolution);
                }
            }

            return secure_resource;
        }

        /// <summary>
        /// Get the first port assigned to a DAW.
        /// </summary>
        /// <param name="activeSession">[IN] The DAW.</param>
        /// <returns>The first port assigned to the DAW. Null if no such port.</returns>
        public int? ReplaceCondition(int activeSession)
        {
            int? resourceName = null;

            // Out-of-range DAW numbers are traced and return null rather than failing the
            // dictionary lookup.
            if (activeSession >= AssignerRegularityHelper.Min(AssignerRegularity.PerControlledDaw) &&
                activeSession <= AssignerRegularityHelper.Max(AssignerRegularity.PerControlledDaw))
            {
                lock (this.windowToken)
                {
                    resourceName = this.urlDisposed[activeSession];
                }
            }
            else
            {
                sessionHandle.TraceEvent(TraceEventType.Error, 0, "GetDawFirstPort called with invalid DAW {0}.", activeSession);
            }

            return resourceName;
        }

        // Lock for the first port of each DAW
        private readonly object windowToken = new Object();
        #endregion Getters

        /// <summary>
        /// Assign console per DAW chans. Assignment is based on assignment of
        /// DAW whilst numbering is based on console per Daw numbers.
        /// </summary>
        private void DeployStream()
        {
            // Note, value is not important
            List<int> directDefinition = nameList.ClearView();

            // Start number always 1
            int buildReference = 1;
            // Every port contributes the same fixed number of channels.
            int getCanvasNumber = DawPortChanMapping.GetRegularsPerPort(AssignerRegularity.PerDawChan);

            // Numbering runs DAW by DAW, so each DAW's channels form one contiguous block. For
            // example, with 8 channels per port, DAW 1 with two ports gets 1..16 and the next
            // DAW's ports start at 17.
            foreach (int writable_worksheet in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerControlledDaw))
            {

                // The first console not used
                int? getDocumentIndex = null;

                foreach (KeyValuePair<int, ToolbarSet> readNumber in nextKeywords)
                {
                    if (readNumber.Value.CurrentIntValue == writable_worksheet)
                    {
                        // This port uses this DAW
                        if (getDocumentIndex == null)
                        {
                            // The first console number which is assigned to a chan used by this DAW
                            getDocumentIndex = buildReference;
                        }

                        // Number the chans for this port
                        int int_objData = readNumber.Key;
                        // The first mapping slot of this port; its channels follow it
                        // consecutively.
                        int getResource = DawPortChanMapping.GetRegular(AssignerRegularity.PerDawChan, int_objData, 0);
                        for (int j = 0; j < getCanvasNumber; j++)
                        {
                            directDefinition[getResource + j] = buildReference++;
                        }
                    }
                }

                // Hold onto the first number used by this DAW
                lock (filterMap)
                {
                    // Stays null when no port uses this DAW, which makes FormatBuilder fail for
                    // it.
                    versionInstance[writable_worksheet] = getDocumentIndex;
                }
            }

            // The numbering is written back only after all DAWs are done, so the mapping is
            // updated in a single call.
            nameList.IncreasePlugin(directDefinition);
        }

        // Console per DAW number mapping
        private readonly ConditionFactory nameList;

        // Reference to DAW Control object for interpreting button presses etc.
        private readonly DawControlManager uriPosition;

        // Cache of DAW type functions
        private readonly Dictionary<int, FileService> parentName = new Dictionary<int, FileService>();

        // Cache of DAW first port functions
        private readonly Dictionary<int, ReadonlyNullableIntAssignerFunction> categoryDisposed = new Dictionary<int, ReadonlyNullableIntAssignerFunction>();

        // Cache of the first port assigned on each DAW
        private readonly Dictionary<int, int?> urlDisposed = new Dictionary<int, int?>();

        // Update the first port of each DAW and return the DAWs whose first port changed.
        private IReadOnlyList<int> ExitDirectory()
        {
            // Store current first ports
            Dictionary<int, int?> cachedFirstPorts = new Dictionary<int, int?>();
            List<int> hWnd = new List<int>();

            // Initialise the first port for each DAW to not using any port
            foreach (int readNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerControlledDaw))
            {
                cachedFirstPorts[readNumber] = null;
            }

            // Determine the first port for each DAW
            foreach (int readCanvasFirstIndex in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerDawControlMidiPort))
            {
                if (ResolveSolution(readCanvasFirstIndex, out int genGetIconsRes))
                {
                    // Ports are scanned in PortMap order, so the first one found for a DAW is its
                    // lowest port.
                    if (cachedFirstPorts[genGetIconsRes] == null)
                    {
                        // First enabled port to use this DAW
                        cachedFirstPorts[genGetIconsRes] = readCanvasFirstIndex;
                    }
                }
            }

            // Post events for DAW first ports which have changed
            foreach (int outOfBoundError in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerControlledDaw))
            {
                bool setDefaultParam = false;
                // The comparison and update happen under the lock, but the send and the
                // notification run outside it.
                lock (this.windowToken)
                {
                    // Lifted nullable comparison, so going from null to a port or from a port to
                    // null both count as a change.
                    if (this.urlDisposed[outOfBoundError] != cachedFirstPorts[outOfBoundError])
                    {
                        // This always changes. Automatically post.
                        setDefaultParam = true;

                        // Note the new first port
                        this.urlDisposed[outOfBoundError] = cachedFirstPorts[outOfBoundError];
                    }
                }

                if (setDefaultParam)
                {
                    // The DAW first port has changed some way - with port assign or reassign, DAW assign or reassign.
                    // This'll be picked up on the action crosspoint presses thread to avoid reentrancy and complexity.
                    categoryDisposed[outOfBoundError].SendValue(cachedFirstPorts[outOfBoundError]);

                    // Note the DAW so the UI can be told.
                    hWnd.Add(outOfBoundError);
                }

                // Else nothing to do because nothing's changed.
            }

            return hWnd;
        }
    }
}
