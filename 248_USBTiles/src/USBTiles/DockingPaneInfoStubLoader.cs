namespace USBTiles
{
    /// <summary>A <see cref="DomainTokenStubLoader">USB Tile</see> that is used for bar graphs.</summary>
    public class DockingPaneInfoStubLoader : DomainTokenStubLoader
    {
        /// <summary>
        /// The animation speed is always looked up for peak-hold display.
        /// </summary>
        private const PRIRORA.MeterSlotsLib.MeterDisplayType syncObjectList = PRIRORA.MeterSlotsLib.MeterDisplayType.PeakHold;
        private readonly double firstGenerator;
        private readonly double currentReason;
        private readonly double cancelCount;
        private double firstAddress;
        private bool rootMessage;
        private long lastName;

        /// <summary>Instantiates a <see cref="DockingPaneInfoStubLoader">BarTile</see>.</summary>
        /// <param name="urlList">The name of the <see cref="Element">Control</see>.</param>
        /// <param name="cancelInitialized">The <see cref="PRIRORA.NetworkTypes.AssignerRegularity">attributes</see> of the tile.</param>
        /// <param name="parentVersion">The minimum width of the tile in grid squares.</param>
        /// <param name="childUrl">The minimum height of the tile in grid squares.</param>
        /// <param name="userDataID">The strings and numbers used in unit conversions.</param>
        /// <param name="categoryID">The fonts for drawing text on the LED.</param>
        public DockingPaneInfoStubLoader(string urlList, PRIRORA.NetworkTypes.AssignerRegularity cancelInitialized, int parentVersion, int childUrl, DirectoryQueueStubLoader userDataID, FunctionQueueStubLoader categoryID) :
            base(urlList, cancelInitialized, parentVersion, childUrl, userDataID, categoryID)
        {
            // Converts the dB limits to linear amplitude: 20 log10(x) = dB, so x = 10^(dB/20); for
            // example, -60 dB gives 0.001.
            firstGenerator = System.Math.Pow(10.0, 0.05 * userDataID.JoinAspect);
            currentReason = System.Math.Pow(10.0, 0.05 * userDataID.UnregisterEditor);
            // The floor value is in dB, used both as the resting bar position and for absent or
            // invalid readings.
            cancelCount = userDataID.InsertPane;
            firstAddress = cancelCount;
            rootMessage = false;
        }

        /// <summary>
        ///     Sends an input event to the <see cref="DockingPaneInfoStubLoader">BarTile</see> so that it can update
        ///     its value.
        /// </summary>
        /// <param name="e">The event.</param>
        public override void Prepare(PRIRORA.NetworkTypes.PrepareEventArgs e)
        {
            base.Prepare(e);
            // Each new event snaps the bar back to the floor, so it rises again from the bottom.
            firstAddress = cancelCount;
        }

        /// <summary>
        /// Updates <see cref="DomainTokenStubLoader.fontID">fonts</see> in the current screen with the value extracted from
        /// <see cref="DomainTokenStubLoader.versionPosition">meterArray</see>.
        /// </summary>
        public override void EditReference()
        {
            // When the data is invalid, the display is cleared and the animation state is left as
            // it is.
            if (versionPosition == null || uriSet != PRIRORA.NetworkTypes.OutputValidity.Valid)
            {
                fontID.SplitStore();
                return;
            }

            double targetAddress = cancelCount;
            double targetPeakHold = cancelCount;
            System.Collections.Generic.List<PRIRORA.NetworkTypes.MeterEntry> meterEntries = versionPosition.MeterEntries;
            rootMessage = false;

            foreach (PRIRORA.NetworkTypes.MeterEntry meterEntry in meterEntries)
            {
                double[] doubles = MeterSlots.EditorSerializerRegistryTree.UnregisterEditor(meterEntry);
                double targetCurvePos;
                if (double.IsNaN(doubles[0]) || doubles[0] <= 0.0)
                {
                    targetCurvePos = cancelCount;
                }
                else
                {
                    double level = doubles[0];
                    // A value below the range is pushed just under the minimum so that the bar
                    // reads as below range rather than exactly at it.
                    if (level < firstGenerator)
                    {
                        level = firstGenerator - 1E-9;
                    }
                    else if (level > currentReason)
                    {
                        level = currentReason;
                    }
                    targetCurvePos = 20.0 * System.Math.Log10(level); // in dB.
                }

                double targetPeakPos;
                if (double.IsNaN(doubles[1]) || doubles[1] <= 0.0)
                {
                    targetPeakPos = cancelCount;
                }
                else
                {
                    // The peak value is not clamped, unlike the level, so peak hold can go past
                    // either limit.
                    targetPeakPos = 20.0 * System.Math.Log10(doubles[1]); // in dB.
                }

                // Every entry is compared against the floor, so the bar and the peak can never
                // drop below it.
                targetAddress = System.Math.Max(targetAddress, targetCurvePos);
                targetPeakHold = System.Math.Max(targetPeakHold, targetPeakPos);

                if (!rootMessage)
                {
                    rootMessage = MeterSlots.EditorSerializerRegistryTree.InsertPane(meterEntry);
                }
            }

            // Bar graph animation.
            long timestamp = System.Diagnostics.Stopwatch.GetTimestamp();
            // On the first call lastName is zero, so the elapsed time is huge and the bar jumps
            // straight to its target.
            double elapsedSeconds = (double)(timestamp - lastName) / System.Diagnostics.Stopwatch.Frequency;
            lastName = timestamp;

            bool movingUp = targetAddress >= firstAddress; // If we're going up, we're rising from bottom, else we're sinking from top.
            // The speed is a rate per second and depends on direction and current position; when
            // moving down it is expected to be negative, because it is added to the position.
            double animationDistance = MeterSlots.FunctionServiceRegistryTree.ListMemory(movingUp, firstAddress, syncObjectList);
            animationDistance *= elapsedSeconds;
            if (movingUp)
            {
                // The step is clamped so the bar lands on the target instead of passing it.
                animationDistance = System.Math.Min(animationDistance, targetAddress - firstAddress); // Limit to distance to cover.
            }
            else
            {
                animationDistance = System.Math.Max(animationDistance, targetAddress - firstAddress); // Limit to distance to cover.
            }

            firstAddress += animationDistance;

            fontID.DisconnectDialog(firstAddress, targetPeakHold, rootMessage);
        }
    }
}
