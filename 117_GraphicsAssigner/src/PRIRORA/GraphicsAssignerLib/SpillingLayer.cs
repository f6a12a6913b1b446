namespace PRIRORA.GraphicsAssignerLib
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    using PRIRORA.AssignerLib;
    using PRIRORA.CmdInterp;
    using PRIRORA.GraphicsAssignerLib.Layers;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Spilling layer.
    /// </summary>
    public class SpillingLayer : IAssignerLayer, IDisposable
    {
        /// <summary>
        /// Number of regulars on one display line.
        /// </summary>
        private const int RegularsPerLine = 12;

        /// <summary>
        /// All spilled reguls (key: index; value: regular and regularity).
        /// </summary>
        private readonly Dictionary<int, RegularAndRegularity> spilledRegulars = new Dictionary<int, RegularAndRegularity>();

        /// <summary>
        /// Previous layer in list.
        /// </summary>
        private readonly IAssignerLayer previousLayer;

        /// <summary>
        /// Helper line to spill functions over several ppath.
        /// </summary>
        private readonly AutoEventAssignerControl spillHelperControl;

        /// <summary>
        /// Session start index.
        /// </summary>
        private int sessionStartIndex;

        /// <summary>
        /// Base regular of spilled regular.
        /// </summary>
        private int spilledRegular;

        /// <summary>
        /// Base regularity of spilled regular.
        /// </summary>
        private AssignerRegularity spilledRegularity;

        /// <summary>
        /// Start index of spilled range.
        /// </summary>
        private int spilledFrom;

        /// <summary>
        /// End index of spilled range.
        /// </summary>
        private int spilledTo;

        /// <summary>
        /// The parent informer.
        /// </summary>
        private LayerChangeDelegate parentInformer;

        /// <summary>
        /// Flag to enable mono spilling.
        /// </summary>
        private static bool monoSpillEnabled = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpillingLayer"/> class.
        /// </summary>
        /// <param name="layer">Layer in the assigner chain to wrap.</param>
        public SpillingLayer(IAssignerLayer layer)
        {
            PriroraAssert.Assert(layer != null, "Cannot wrap a null layer.");

            this.previousLayer = layer;
            // The helper control is numbered per layer (PerAutomatic). Its DisplayChanged event is
            // the only source of spilled slaves.
            this.spillHelperControl = new AutoEventAssignerControl("SpillHelperCtl", AssignerRegularity.PerAutomatic);

            // Init state.
            this.sessionStartIndex = -1;
            // -1 marks "no spilled range". EndSession and OnSpillChanged rely on that value to
            // decide whether to notify.
            this.spilledFrom = -1;
            this.spilledTo = -1;

            // Attach to events of underlying assigner.
            this.spillHelperControl.DisplayChanged += this.OnSpillChanged;
            // Changes from the wrapped layer are passed through unchanged, so the parent sees one
            // combined stream.
            this.previousLayer.OnLayerChanged += this.OnUnderlyingLayerChanged;
        }

        /// <summary>
        /// Static constructor to register commands.
        /// </summary>
        static SpillingLayer()
        {
            // This runs once per AppDomain, on the first use of the type, so the SPill command
            // level is registered a single time no matter how many layers are created.
            RegisterCommands();
        }

        /// <summary>
        /// Gets the index of the regular that is spilled if any.
        /// </summary>
        public int SpilledRegular
        {
            get { return this.spilledRegular; }
        }

        /// <summary>
        /// Gets the regularity of the regular that is spilled if any.
        /// </summary>
        public AssignerRegularity SpilledRegularity
        {
            get { return this.spilledRegularity; }
        }

        /// <summary>
        /// Detach from displays event of assigner below.
        /// </summary>
        public void Dispose()
        {
            // The wrapped layer is disposed together with this one, so this layer owns it.
            this.previousLayer.OnLayerChanged -= this.OnUnderlyingLayerChanged;

            (this.previousLayer as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Identify indexes that are spilled by evaluating result of helper assigner control and update cache.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="eventArgs">PathList and Display.</param>
        private void OnSpillChanged(object sender, ValueEventArgs eventArgs)
        {
            PathListValueEventArgs eventData = eventArgs as PathListValueEventArgs;
            // Empty arguments, or arguments that are not PathListValueEventArgs, leave the cache
            // and the range untouched and notify nobody.
            if (eventData?.PathIds != null && eventData.PathIds.Count > 0)
            {
                // Determine if anything in the current display has changed, by comparing
                // regular and regularity of the current display with the previously cached
                // display. In addition we keep track of a range of values that have changed
                // to (later) be able to notify our parent which part of the overall
                // display is dirty.

                int regular;
                AssignerRegularity regularity;
                // The underlying layer is expected to hold the session start index whenever the
                // helper control reports slaves.
                bool fetch = this.previousLayer.GetRegular(this.sessionStartIndex, out regular, out regularity);
                PriroraAssert.Assert(fetch, "Layer does not contain index.");

                // Use index of start of spilled structure.
                int tail = this.sessionStartIndex;

                // Initialize dirty area.
                int fromIndex = tail;
                int toIndex = tail;

                int from;
                int to;

                lock (this.spilledRegulars)
                {
                    // Always cleanup the cache and update it with findings in this method.
                    this.spilledRegulars.Clear();

                    // Add data from assigner output.
                    int slaveCount = eventData.PathIds.Count;

                    // If the number of regulars in the current display is zero, we have to
                    // update our cache to be empty, so only add results if the count is non-zero.
                    // Also only add when the number of elements is more than 1, because in that case
                    // we will get a signal indicating a function being shown on 1 pathway only,
                    // while there is no function spilled and no recognized as spilling (firstgenerator IS
                    // and firstgenerator definition if the firstgenerator flag is not set. In that case
                    // we can use this signal and use line height to determine the number of lines
                    // to determine the slave count.
                    if (slaveCount > 1 || MonoSpillEnabled)
                    {
                        for (int slave = 0; slave < slaveCount; slave++)
                        {
                            // Slaves are placed after the master, but never past the end of its
                            // 12-wide display line. When tail reaches a multiple of
                            // RegularsPerLine, it wraps back to the first index of that same line.
                            // Example: sessionStartIndex 9 with three slaves gives keys 10, 11 and
                            // then 0 (12 - 12).
                            tail++;
                            if ((tail % RegularsPerLine) == 0)
                            {
                                // New line, reset dirty area to include only the new spilled index.
                                tail -= RegularsPerLine;
                                // After a wrap the dirty area starts at the line's first index.
                                // toIndex keeps its highest value from before the wrap, so with
                                // the example above the range is 0..11.
                                fromIndex = tail;
                            }
                            else
                            {
                                // Update dirty to with cache.
                                toIndex = tail;
                            }

                            // The RegularAndRegularity constructor takes the regularity first and
                            // the regular second.
                            RegularAndRegularity regularAndRegularity = new RegularAndRegularity(eventData.PathIds[slave].Regularity, eventData.PathIds[slave].Regular);
                            // The indexer overwrites any earlier entry. If there are more slaves
                            // than free positions on the line, later slaves replace earlier ones
                            // at the same key.
                            this.spilledRegulars[tail] = regularAndRegularity;
                        }
                    }

                    // Notify.
                    from = fromIndex;
                    // The range reported to the parent covers both the old and the new spilled
                    // area, so indexes that are no longer spilled get redrawn too. A negative
                    // spilledFrom means nothing was spilled before, so only the new range counts.
                    if (this.spilledFrom >= 0 && this.spilledFrom < fromIndex)
                    {
                        from = this.spilledFrom;
                    }

                    to = toIndex;
                    if (this.spilledTo > toIndex)
                    {
                        to = this.spilledTo;
                    }

                    // Remember the new range so the next change or EndSession can include it in
                    // its notification.
                    this.spilledFrom = fromIndex;
                    this.spilledTo = toIndex;
                }

                // Listeners are invoked outside the lock so their callbacks can call GetElementAt
                // and the other locked members without holding spilledRegulars.
                this.parentInformer?.Invoke(from, to);
            }
        }

        /// <summary>
        /// Forget about spill session; everything has to be recalculated.
        /// </summary>
        private void EndSession()
        {
            int spillStart = -1;
            int spillEnd = -1;

            // Indicate no active spilling.
            Assigner.TheAssigner.AssignByName(this.spillHelperControl, "No Function", AssignerRegularity.NotSet, 0, 0);

            lock (this.spilledRegulars)
            {
                // Only a session with a start index has a range worth reporting. Calling this when
                // no session is active only reassigns the helper control.
                if (this.sessionStartIndex >= 0)
                {
                    // Update cache.
                    this.sessionStartIndex = -1;
                    // The range is copied under the lock so it can be reported after the lock is
                    // released.
                    spillStart = this.spilledFrom;
                    spillEnd = this.spilledTo;
                    this.spilledFrom = -1;
                    this.spilledTo = -1;
                    this.spilledRegulars.Clear();
                }
            }

            // spillEnd can be lower than the last index used before a wrap, but it is the range
            // recorded by OnSpillChanged.
            if (spillStart >= 0)
            {
                // We were spilled, notify our parent of the fact
                // that all after spillStart have been changed now.
                this.parentInformer?.Invoke(spillStart, spillEnd);
            }
        }

        /// <summary>
        /// Update spilled index.
        /// </summary>
        /// <param name="spilledIndex">Index to spill.</param>
        /// <remarks>The actual for loop of the spill operating is performed by the
        /// OnSpillChanged method.</remarks>
        public void Spill(int spilledIndex)
        {
            // The cache is read under the lock that OnSpillChanged fills it under.
            bool spilledSlave;
            lock (this.spilledRegulars)
            {
                spilledSlave = this.spilledRegulars.ContainsKey(spilledIndex);
            }

            if (spilledIndex < 0)
            {
                // Negative spill value means we should end the spilled session.
                this.EndSession();
            }
            else if (this.sessionStartIndex != spilledIndex && !spilledSlave)
            {
                // Only force re-evaluation is the spill operation will have a different effect than
                // a previous operation in this session.
                bool fetch = this.previousLayer.GetRegular(spilledIndex, out this.spilledRegular, out this.spilledRegularity);
                if (fetch)
                {
                    // The session start is set before the master check. For a non-master,
                    // EndSession then resets it to -1 and clears the previous spill.
                    this.sessionStartIndex = spilledIndex;

                    // Only spill masters.
                    if (AssignerRegularityHelper.IsMasterRegularity(this.spilledRegularity))
                    {
                        // Spill an element of a display using the forreach spilling assigner.
                        Assigner.TheAssigner.AssignByName(this.spillHelperControl, "FormatSlaves", this.spilledRegularity, this.spilledRegular, 0);
                    }
                    else
                    {
                        // Spill of slave requested; just set session to raw below.
                        this.EndSession();
                    }
                }
            }
        }

        /// <summary>
        /// Handle an update notification of the underlying layer by propagating the
        /// change notification to our parent and thereby to the GraphicsAssigner.
        /// </summary>
        /// <param name="from">Start of range (incl).</param>
        /// <param name="to">End of range (incl).</param>
        private void OnUnderlyingLayerChanged(int from, int to)
        {
            this.parentInformer?.Invoke(from, to);
        }

        /// <summary>
        /// Gets the regular and regularity of the element with the specified index at this time.
        /// </summary>
        /// <param name="index">Index of element to get information on.</param>
        /// <param name="regular">Regular of element.</param>
        /// <param name="regularity">Regularity of element.</param>
        /// <returns>True if both Regular and Regularity are available for the specified index and this is the
        /// case at the time the call is made.</returns>
        public bool GetRegular(int index, out int regular, out AssignerRegularity regularity)
        {
            // The element flag is discarded. Spilled and underlying entries both count as
            // available.
            return this.GetElementAt(index, out regular, out regularity, out LayerElementFlagEnum _);
        }

        /// <summary>
        /// Gets the regular and regularity of the element with the specified index at this time.
        /// </summary>
        /// <param name="index">Index of element to get information on.</param>
        /// <param name="regular">Regular of element.</param>
        /// <param name="regularity">Regularity of element.</param>
        /// <param name="elementFlag">Flag set.</param>
        /// <returns>True if both Regular and Regularity are available for the specified index and this is the
        /// case at the time the call is made.</returns>
        public bool GetElementAt(int index, out int regular, out AssignerRegularity regularity, out LayerElementFlagEnum elementFlag)
        {
            // Check if we have spilled regular at index.
            lock (this.spilledRegulars)
            {
                // Spilled slaves shadow whatever the underlying layer holds at the same index.
                if (this.spilledRegulars.TryGetValue(index, out RegularAndRegularity result))
                {
                    regular = result.Regular;
                    regularity = result.Regularity;
                    elementFlag = LayerElementFlagEnum.Spilled;
                    return true;
                }
            }

            // Not spilled.
            return this.previousLayer.GetElementAt(index, out regular, out regularity, out elementFlag);
        }

        /// <summary>
        /// Gets the total number of regulars at this time.
        /// </summary>
        /// <returns>The number of regulars.</returns>
        public int GetNumberOfRegulars()
        {
            return this.previousLayer.GetNumberOfRegulars();
        }

        /// <summary>
        /// Gets the last regular.
        /// </summary>
        /// <param name="regular">Last regular.</param>
        /// <param name="regularity">Last regularity.</param>
        /// <returns>True if there are regulars to get.</returns>
        public bool GetLastRegular(out int regular, out AssignerRegularity regularity)
        {
            // With zero regulars this looks up -1. Keys are never negative, so the call falls
            // through to the wrapped layer.
            int numOfElements = this.GetNumberOfRegulars() - 1;

            lock (this.spilledRegulars)
            {
                if (this.spilledRegulars.TryGetValue(numOfElements, out RegularAndRegularity result))
                {
                    regular = result.Regular;
                    regularity = result.Regularity;
                    return true;
                }
            }

            return this.previousLayer.GetLastRegular(out regular, out regularity);
        }

        /// <summary>
        /// Gets the index of the first Regular start with index and forwards that equals regular and regularity.
        /// </summary>
        /// <param name="index">Start index.</param>
        /// <param name="regular">Regular to find.</param>
        /// <param name="regularity">Regularity to find.</param>
        /// <returns>Index of first regular equal to regular and regularity. Return -1 if not existing.</returns>
        public int IndexOfRegular(int index, int regular, AssignerRegularity regularity)
        {
            int foundIndex = this.previousLayer.IndexOfRegular(index, regular, regularity);
            int firstSpilled = -1;
            lock (this.spilledRegulars)
            {
                foreach (int spilledIndex in this.spilledRegulars.Keys)
                {
                    // The underlying match is discarded when a spilled slave with different
                    // content covers that index, because the slave is what is shown there.
                    if (spilledIndex == foundIndex && (this.spilledRegulars[spilledIndex].Regular != regular || this.spilledRegulars[spilledIndex].Regularity != regularity))
                    {
                        // Spilled element found before in list, regular or regularity differ to
                        // spilled element, so return spilled element.
                        foundIndex = -1;
                    }

                    // Keys are visited in dictionary order, so the lowest matching spilled index
                    // is kept.
                    if (spilledIndex >= index && this.spilledRegulars[spilledIndex].Regular == regular && this.spilledRegulars[spilledIndex].Regularity == regularity && (firstSpilled < 0 || spilledIndex < firstSpilled))
                    {
                        // Spilled element found, remember it.
                        firstSpilled = spilledIndex;
                    }
                }
            }

            if (firstSpilled >= 0 && (foundIndex < 0 || firstSpilled < foundIndex))
            {
                return firstSpilled;
            }

            return foundIndex;
        }

        /// <summary>
        /// Is the element with index index spilled?
        /// </summary>
        /// <param name="index">Index to check.</param>
        /// <returns>True if element with index index is spilled, false otherwise.</returns>
        public bool IndexIsSpilled(int index)
        {
            // This is true only for the master index the session started from. The slaves are
            // reported by IndexIsSpilledSlave.
            return index >= 0 && index < this.previousLayer.GetNumberOfRegulars() && this.sessionStartIndex == index;
        }

        /// <summary>
        /// Is the element with index index spill helper index?
        /// </summary>
        /// <param name="index">Index to check.</param>
        /// <returns>True if element with index index is spill helper index, false otherwise.</returns>
        public bool IndexIsSpilledSlave(int index)
        {
            lock (this.spilledRegulars)
            {
                return index >= 0 && index < this.previousLayer.GetNumberOfRegulars() && this.spilledRegulars.TryGetValue(index, out _);
            }
        }

        /// <summary>
        /// Is the given path a path of a spilled slave function.
        /// </summary>
        /// <param name="rnr">Regular and regularity to check.</param>
        /// <returns>True if path is path of spilled slave function, false otherwise.</returns>
        public bool PathIsSpilledSlave(RegularAndRegularity rnr)
        {
            // The comparison uses the equality of RegularAndRegularity and reads the dictionary
            // under the lock.
            lock (this.spilledRegulars)
            {
                return this.spilledRegulars.ContainsValue(rnr);
            }
        }

        /// <summary>
        /// Gets the total number of function indexes at this time.
        /// </summary>
        /// <returns>The number of function indexes.</returns>
        public int GetNumberOfFunctionIndexes()
        {
            // This layer reports -1 instead of a function index count.
            return -1;
        }

        /// <summary>
        /// Returns the layer that we are wrapping in the Assigner Chain.
        /// </summary>
        /// <returns>The wrapped Assigner layer.</returns>
        public IAssignerLayer Unwrap()
        {
            return this.previousLayer;
        }

        /// <summary>
        /// Event used to indicate to the Graphics Assigner that the display has changed in
        /// the specified range of indexes.
        /// </summary>
        public event LayerChangeDelegate OnLayerChanged
        {
            add
            {
                LayerChangeDelegate previousValue = this.parentInformer;
                LayerChangeDelegate desired;

                do
                {
                    desired = previousValue;
                    // This is a lock-free subscribe. Delegates are immutable, so the combined
                    // delegate is swapped in only if parentInformer has not changed in the
                    // meantime. Otherwise the loop retries with the value another thread stored.
                    previousValue = Interlocked.CompareExchange(ref this.parentInformer, desired + value, desired);
                }
                while (previousValue != desired);
            }

            remove
            {
                LayerChangeDelegate previousValue = this.parentInformer;
                LayerChangeDelegate desired;

                do
                {
                    desired = previousValue;
                    // This is the same compare-and-swap retry as in add. Removing a handler that
                    // was never added leaves the delegate unchanged.
                    previousValue = Interlocked.CompareExchange(ref this.parentInformer, desired - value, desired);
                }
                while (previousValue != desired);
            }
        }

        /// <summary>
        /// Unused event is never used because we wrap rather than accept connections.
        /// </summary>
        event ResetStartIndexDelegate IAssignerLayer.OnResetStartIndex
        {
             // Subscriptions are silently dropped, so handlers added here are never called.
             add { }
             remove { }
        }

        /// <summary>
        /// Unused event is never used because we wrap rather than accept connections.
        /// </summary>
        event SetStartIndexDelegate IAssignerLayer.OnSetStartIndex
        {
             add { }
             remove { }
        }

        /// <summary>
        /// Register commands.
        /// </summary>
        private static void RegisterCommands()
        {
            CmdLevel spillCommands = new CmdLevel("SPill", "Spill commands");
            spillCommands.AddCmd(new Cmd("MONoSpillEnable", "<true|false> Set mono spill enabled/disabled.", SetMonoSpillEnabled, new MandatoryArgument("enabled", "Enabled <true|false>")));
            // The command is added to the process-wide interpreter, so MONoSpillEnable affects
            // every SpillingLayer instance through the static flag.
            Singleton<Interp>.Instance.AddCmd(spillCommands);
        }

        /// <summary>
        /// Gets or sets a value indicating whether mono spill is enabled.
        /// </summary>
        private static bool MonoSpillEnabled { get => monoSpillEnabled; set => monoSpillEnabled = value; }

        /// <summary>
        /// Enable or disable mono spill and report the resulting state.
        /// </summary>
        /// <param name="arguments">Arguments.</param>
        private static void SetMonoSpillEnabled(UserArgumentValues arguments)
        {
            // An argument that cannot be read as a bool leaves the flag unchanged, but the current
            // state is still printed.
            if (arguments.GetBoolValueForArgument("enabled", out bool enabled))
            {
                // The change affects only later OnSpillChanged calls. Displays that are already
                // spilled are not recomputed.
                MonoSpillEnabled = enabled;
            }

            Console.WriteLine("Mono spill {0}", MonoSpillEnabled ? "enabled" : "disabled");
        }


        /// <summary>
        /// Show actual layer
        /// </summary>
        /// <param name="preamble">Insert preamble.</param>
        public void Show(string preamble)
        {
            // The count is read again on each pass, so the listing follows the wrapped layer if it
            // changes while printing.
            for (int index = 0; index < this.GetNumberOfRegulars(); index++)
            {
                this.GetElementAt(index, out int regular, out AssignerRegularity regularity, out LayerElementFlagEnum flags);
                // A spilled slave is listed with the content of the spilled entry and the Spilled
                // flag, not with what the wrapped layer holds at that index.
                Console.WriteLine($"{preamble}Index:{index:D3} Regular:{regular} Regularity:{regularity} Flags:{flags} Spill:{(this.IndexIsSpilled(index) ? "Spilled" : this.IndexIsSpilledSlave(index) ?  "SpilledSlave" : "No")}");
            }
        }
    }
}
