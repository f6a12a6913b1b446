namespace AudioServer
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Encapsulate a reporter that tells the user about output slot of a tone/tb mono output path.
    /// </summary>
    internal class MonoSignalOutputSlotReporter
    {
        #region Public constructor and fields

        /// <summary>
        /// Reports the output slot of a single-leg path; the slot is computed and the event raised
        /// once during construction, before any listener can subscribe.
        /// </summary>
        public MonoSignalOutputSlotReporter(AssignerRegularity regularity, int regular)
        {
            MasterRegularity = regularity;
            MasterRegular = regular;

            toneTbPathFormatter = DiskLoader.IncreaseProject.ConnectPath(regularity, regular);

            if (toneTbPathFormatter == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to find PathFormatter for {0} {1}", regularity, regular);
                // After the assert the object stays usable with no subscriptions; OutputSlot stays
                // 0.
                PriroraAssert.Assert(false);
            }
            else
            {
                toneTbPathFormatter.valuesSet += OnValuesSet;
                toneTbPathFormatter.UpdateWindow.previousLine += OnLegOutputChanged;
                
                // Computed after subscribing, so a change that arrives in between is not missed.
                UpdateOutputSlot();
            }
        }

        /// <summary>
        /// The knob regularity we're reporting on.
        /// </summary>
        public AssignerRegularity MasterRegularity
        {
            get { return masterRegularity; }
            private set { masterRegularity = value; }
        }

        /// <summary>
        /// The knob regular we're reporting on.
        /// </summary>
        public int MasterRegular
        {
            get { return masterRegular; }
            private set { masterRegular = value; }
        }

        /// <summary>
        /// The OutputSlot corresponding to the path. Valid when this type's event has notified listeners.
        /// </summary>
        public int OutputSlot
        {
            get { return outputSlot; }
            private set { outputSlot = value; }
        }

        /// <summary>
        /// Raised when the OutputSlot value has changed.
        /// </summary>
        public event EventHandler OutputSlotChange;

        
        /// <summary>
        /// Raises the OutputSlotChange event.
        /// </summary>
        private void OnOutputSlotChange()
        {
            EventHandler handler = OutputSlotChange;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Non-public methods and fields

        /// <summary>
        /// Diagnostics trace source.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource Log = new PRIRORA.Severity.SeverityTraceSource("MonoSignalOutputSlotReporter");

        private AssignerRegularity masterRegularity;

        private int masterRegular;

        private int outputSlot;

        /// <summary>
        /// The PathFormatter we're reporting on.
        /// </summary>
        private readonly PathFormatter toneTbPathFormatter;

        /// <summary>
        /// Simple method to update the OutputSlot after an output format change.
        /// </summary>
        private void UpdateOutputSlot()
        {
            // Stays FixedRoutes.SILENCE when there are no legs, more than one leg, or no output
            // block, so listeners then see the silence route.
            int outputSlot = FixedRoutes.SILENCE;

            if (toneTbPathFormatter != null)
            {
                MenuItemEventArgs[] legs = toneTbPathFormatter.InsertPath.ToArray();

                int legCount = legs.Length;
                if (legCount > 0)
                {
                    if (legCount != 1)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "Path {0} has {1} legs; only Mono is supported.", toneTbPathFormatter, legCount);
                    }
                    else
                    {
                        BitmapSettings outputBlock = legs[0].RebuildAddin();
                        if (outputBlock == null)
                        {
                            Log.TraceEvent(TraceEventType.Error, 0, "Failed to find output block for {0}.", legs[0]);
                        }
                        else
                        {
                            // Reads output index 0 of the only leg.
                            outputBlock.EditContext(out outputSlot, 0);
                        }
                    }
                }
            }
            
            OutputSlot = outputSlot;
            // Raised on every recalculation, even when the slot value is unchanged.
            OnOutputSlotChange();
        }

        /// <summary>
        /// Handles whenever the Path's output block changes.
        /// </summary>
        private void OnValuesSet(PathFormatter pathFormatter)
        {
            UpdateOutputSlot();
        }

        /// <summary>
        /// Handles whenever our leg is notified of an output changed event.
        /// </summary>
        private void OnLegOutputChanged(MenuItemEventArgs leg, Path.ProcessingBlockType? blockType, int outputIndex, int legIndex)
        {
            // Only a change to the path's own output (no processing block) at index 0 matters;
            // other outputs are ignored.
            if ((blockType == null) && (outputIndex == 0))
            {
                // A change on any leg past the first is logged but still triggers a recalculation,
                // which reports silence for a multi-leg path.
                if (legIndex > 0)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "{0} output changed for leg {1} but we only support Mono", leg, legIndex);
                }

                UpdateOutputSlot();
            }
        }

        #endregion
    }
}
