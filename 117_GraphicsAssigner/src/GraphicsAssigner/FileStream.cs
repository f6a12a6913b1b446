namespace GraphicsAssigner
{
    using System.Diagnostics;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Assigner function that converts bus regularity into bus page select commands
    /// </summary>
    public class FileStream : AssignerFunction
    {
        /// <summary>
        /// The trace source for this function.
        /// </summary>
        private static readonly SeverityTraceSource source = new SeverityTraceSource("BusPagesFunction");

        /// <summary>
        /// Formatted layer used to determine empty pages.
        /// </summary>
        private readonly FileEventArgs formattedLayer;

        /// <summary>
        /// The bus page size (number of regularitys to display)
        /// </summary>
        private readonly int pageSize;

        /// <summary>
        /// Bus regularity to represent.
        /// </summary>
        private readonly AssignerRegularity busRegularity;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileStream"/> class.
        /// </summary>
        /// <param name="name">The name of the function.</param>
        /// <param name="regularity">The regularity of function.</param>
        /// <param name="regular">The regular of the function.</param>
        /// <param name="card">The card address of the switcher.</param>
        /// <param name="busRegularity">The bus regularity to represent.</param>
        /// <param name="busPageSize">The bus page size.</param>
        /// <param name="colourType">The colour type of the module LEDs.</param>
        public FileStream(
            string name,
            AssignerRegularity regularity,
            int regular,
            int card,
            AssignerRegularity busRegularity,
            int busPageSize,
            LedColourType colourType = LedColourType.Off)
            : base(name, regularity, regular, card, DisplayAs.DisplayText, new IntValueEventArgs(0), InputValidity.InputNotSupported, OutputValidity.OutputOk, DisplayUnits.None, colourType)
        {
            this.busRegularity = busRegularity;
            this.pageSize = busPageSize;

            // The layer is looked up by name as "Formatted" followed by the bus regularity, so the
            // names must match.
            this.formattedLayer = Singleton<ActivatorLoader>.Instance.FreeEmulator("Formatted" + busRegularity);
            if (this.formattedLayer != null)
            {
                // The mask is computed once up front so displays start correct, before any change
                // event fires.
                this.UpdatePages();
                this.formattedLayer.previousUserData += this.OnFormattedLayerChanged;
            }
            else
            {
                source.TraceEvent(TraceEventType.Error, 0, "Could not find formatted layer for bus regularity {0}.", busRegularity);
            }
        }

        /// <summary>
        /// Update the active pages mask and send.
        /// </summary>
        private void UpdatePages()
        {
            int pageMask = 0;
            int regular, indexMask;
            AssignerRegularity regularity;
            // The loop bound uses <=, so NumRegulars itself is included. This covers 0..N, which
            // is N+1 regulars.
            for (regular = 0; regular <= AssignerRegularityHelper.NumRegulars(this.busRegularity); regular++)
            {
                if (this.formattedLayer.HideMemory(regular, out indexMask, out regularity))
                {
                    // Example: with pageSize 8, regular 17 falls on page 2 and sets bit 4 (1 <<
                    // 2). A pageSize of 0 would throw on the division.
                    int page = regular / this.pageSize;
                    // Only 32 pages fit in an int. Pages 32 and above are traced and left out of
                    // the mask.
                    if (page > 31)
                    {
                        source.TraceEvent(
                            TraceEventType.Error, 0, "UpdatePages unable to represent {0} page {1} in an int bitfield", this.busRegularity, page);
                    }
                    else
                    {
                        pageMask |= 1 << page;
                    }
                }
            }

            this.SendToDisplays(new IntValueEventArgs(pageMask));
        }

        /// <summary>
        /// Update the active pages mask and send.
        /// </summary>
        /// <param name="first">The first value of the change.</param>
        /// <param name="second">The second value of the change.</param>
        private void OnFormattedLayerChanged(int first, int second)
        {
            this.UpdatePages();
        }

        /// <summary>
        /// Assigner function for input point of the bus pages module.
        /// </summary>
        /// <param name="value">The value sent to this function.</param>
        protected override void Input(ValueEventArgs value)
        {
            /* No inputs */
        }
    }
}
