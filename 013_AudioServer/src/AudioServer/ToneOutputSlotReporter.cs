namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioServer.Common.AudioUtils;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.AssignerLib.FunctionViewer;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Encapsulate a reporter that tells the user about an output slot prefix of a tone output path
    /// with a given format.
    /// </summary>
    internal class ToneOutputSlotReporter
    {
        #region Public constructor, properties and fields

        /// <summary>
        /// Most of the work here is in constructing internal structures with variable number of active paths per tone output;
        /// try to do this work once only.
        /// </summary>
        public ToneOutputSlotReporter(AssignerRegularity regularity)
        {
            // Builds subscriptions once; slots are then computed lazily per format and cached
            // until a change clears the cache.
            toneRegularity = regularity;

            formattedPathManager = DiskLoader.IncreaseProject.FormatStream(regularity);
            if (formattedPathManager == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to find FormattedPathManager for {0}.", regularity);
                PriroraAssert.Assert(false);
                // An early return leaves mapViewerControl null and no subscriptions, so the cache
                // is never cleared.
                return;
            }

            mapViewerControl = PathNumMapViewer.TheViewer.GetMapViewerControl(toneRegularity);
            if (mapViewerControl == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to find PathNumMapViewer for {0}.", regularity);
                PriroraAssert.Assert(false);
                return;
            }

            foreach (int regular in toneRegularity.AllRegulars())
            {
                PathFormatter pathFormatter = formattedPathManager.DisposeStream(regular);
                if (pathFormatter == null)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Failed to find PathFormatter for {0} {1}.", regularity, regular);
                    PriroraAssert.Assert(false);
                }
                else
                {
                    //  Ensure we'll recalc the OutputSlots of our tone Mono output paths whenever
                    //  the  Path changes or the Process's output block changes.
                    pathFormatter.valuesSet += OnValuesSet;
                    // Only output index 0 changes with no block type clear the cache.
                    pathFormatter.UpdateWindow.previousLine += OnLegOutputChanged;

                    //  Do the same thing if the TonePath is formatted (or not).
                    mapViewerControl.ValueChanged += OnMapViewerValueChanged;
                }
            }
        }

        /// <summary>
        /// Raised when the OutputSlotsValid state of the OutputSlot has changed.
        /// </summary>
        public event EventHandler OutputSlotsValidChanged;

        #endregion

        #region Non-public methods and fields

        /// <summary>
        /// Simple method to raise the public event when the internal OutputSlotsValid state has changed.
        /// </summary>
        private void OnOutputSlotsValidChanged()
        {
            EventHandler handler = OutputSlotsValidChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Diagnostics trace source.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource Log = new PRIRORA.Severity.SeverityTraceSource("ToneOutputSlotReporter");

        /// <summary>
        /// Our notion of a default format - the first format's first component:
        /// </summary>
        private static readonly FormatComponent DefaultFormatComponent = StandardFormats.MonoFormat.FormatComponents.First();

        private readonly AssignerRegularity toneRegularity;

        private readonly PRIRORA.RalneRen.Platform.PathNumberMapViewer.PathNumMapViewerControl mapViewerControl;

        private readonly ServerSite formattedPathManager;
        

        #region Output Slot methods

        /// <summary>
        /// Guards the cache; GetOutputSlot computes inside the lock and ComputeOutputSlot may
        /// reenter GetOutputSlot for the default format, which works because Monitor locks are
        /// reentrant on the same thread.
        /// </summary>
        private readonly object outputSlotLock = new object();

        /// <summary>
        /// Dictionary of computed format -> OutputSlot associations.
        /// </summary>
        private readonly Dictionary<FormatComponent, int> outputSlots = new Dictionary<FormatComponent, int>();

        /// <summary>
        /// A null format means the default mono format component, so null and that component share
        /// one cache entry.
        /// </summary>
        public int GetOutputSlot(FormatComponent formatComponent)
        {
            //  If there's no format already specified, use the default format:
            if (formatComponent == null)
            {
                formatComponent = DefaultFormatComponent;
            }

            //  We don't want output slot computation to get crossed:
            int outputSlot;
            lock (outputSlotLock)
            {
                if (!outputSlots.TryGetValue(formatComponent, out outputSlot))
                {
                    outputSlot = ComputeOutputSlot(formatComponent);

                    // Cache entries stay until InvalidateOutputSlots clears them; a silence result
                    // is cached too.
                    outputSlots.Add(formatComponent, outputSlot);
                }
            }

            return outputSlot;
        }

        /// <summary>
        /// Invalidate the computed OutputSlot..
        /// </summary>
        private void InvalidateOutputSlots()
        {
            // Listeners are told only when something was actually cached, so a clear on an empty
            // cache raises nothing.
            bool ocurrended;

            //  We don't want output slot computation to get crossed:
            lock (outputSlotLock)
            {
                ocurrended = outputSlots.Count > 0;

                outputSlots.Clear();
            }

            // ...and let listeners know if the cache has changed.
            if (ocurrended)
            {
                // Raised outside the lock so handlers calling GetOutputSlot do not run while it is
                // held.
                OnOutputSlotsValidChanged();
            }
        }

        /// <summary>
        /// Walks tone paths in the GUI pane's display order and returns the output slot of the
        /// first leg matching the format component on the first path with that format.
        /// </summary>
        private int ComputeOutputSlot(FormatComponent formatComponent)
        {
            PriroraAssert.Assert(formatComponent != null);

            //  The output slot we're about to compute:
            int? outputSlot = null;

            Format format = formatComponent.ParentFormat;

            IEnumerable<int> displayNumbers;
            if (mapViewerControl != null)
            {
                // Checks mapViewerControl, which the constructor assigns only after
                // formattedPathManager is found.
                displayNumbers = mapViewerControl.VisibleDisplayNumbers;
            }
            else
            {
                displayNumbers = new int[] {};
            }

            //  For each tone Path in the GUI pane (use the GUI pane to get the order)
            foreach (int displayNumber in displayNumbers)
            {
                int toneRegular;

                //  Map the display number to its regular.
                if (mapViewerControl.DisplayToRegular.TryGetValue(displayNumber, out toneRegular))
                {
                    //  Find the corresponding formatted path
                    PathFormatter pathFormatter = formattedPathManager.DisposeStream(toneRegular);
                    if (pathFormatter == null)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "Failed to find PathFormatter for tone regular {0}.", toneRegular);
                        continue;
                    }

                    //  Rather clumsily, we check the format of the tone before deciding its output slot increment...
                    if (ReferenceEquals(pathFormatter.SearchDatabase(), format))
                    {
                        foreach (MenuItemEventArgs leg in pathFormatter.InsertPath)
                        {
                            //  Get it's format
                            FormatComponent legFormat = leg.GetFormatComponent();
                            if (ReferenceEquals(formatComponent, legFormat))
                            {
                                //  Get this leg's output block.
                                BitmapSettings outputBlock = leg.RebuildAddin();
                                if (outputBlock == null)
                                {
                                    Log.TraceEvent(TraceEventType.Error, 0, "Failed to find output block for {0}.", leg);
                                    // A matching leg without an output block yields silence at
                                    // once, with no fallback to the default format.
                                    return FixedRoutes.SILENCE;
                                }
                                else
                                {
                                    int slot;
                                    outputBlock.EditContext(out slot, 0);

                                    //  Leave now, we're done.
                                    return slot;
                                }
                            }
                        }
                
                        // Only the first path with the requested format is searched; if none of
                        // its legs match, the default format's slot is used.
                        break;
                    }
                }
            }

            //  If it's a format we haven't found and it's not the default format, make it the same as the default format:
            if ((outputSlot == null) && (formatComponent != DefaultFormatComponent))
            {
                outputSlot = GetOutputSlot(DefaultFormatComponent);
            }

            //  If it's not found even for the default format(maybe we haven't any TonePaths), always return 0:
            if (outputSlot == null)
            {
                // With no tone paths at all, even the default format resolves to silence.
                outputSlot = FixedRoutes.SILENCE;
            }
            
            return outputSlot.Value;
        }

        #endregion

        #region Event handlers

        private void OnValuesSet(PathFormatter pathFormatter)
        {
            InvalidateOutputSlots();
        }

        private void OnLegOutputChanged(MenuItemEventArgs leg, Path.ProcessingBlockType? blockType, int outputIndex, int legIndex)
        {
            if ((blockType == null) && (outputIndex == 0))
            {
                InvalidateOutputSlots();    
            }
        }

        /// <summary>
        /// A change in the pane's shown order or numbering can change which path is first, so the
        /// whole cache is cleared.
        /// </summary>
        private void OnMapViewerValueChanged(object sender, EventArgs e)
        {
            InvalidateOutputSlots();
        }

        #endregion

        #endregion
    }
}
