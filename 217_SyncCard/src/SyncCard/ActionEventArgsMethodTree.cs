using System.Globalization;

namespace SyncCard
{
    /// <summary>
    /// This class is used to help one write a class that provides version information for
    /// firmware in a sync card.
    /// </summary>
    internal class ActionEventArgsMethodTree
    {
        /// <summary>
        /// The child is created once in the constructor and reused for every version pushed, so all
        /// version messages come from the same assigner function.
        /// </summary>
        private readonly IconOptionsMethodTree childWrapper;
        private ushort outputCollection;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ActionEventArgsMethodTree()
        {
            // Create the child class that does all the work.
            childWrapper = new IconOptionsMethodTree();
        }

        /// <summary>
        /// This is the mandatory public property that is used to write
        /// the firmware version retrieved from the Sync Card Core to this class. Call this
        /// method as soon as you receive it to begin the process of making it
        /// available to displays.
        /// </summary>
        public ushort RebuildServer
        {
            // Each assignment pushes a fresh message to displays, even when the value is
            // unchanged; the second number is always sent as 0 and the status as "Up to date".
            set
            {
                // Record the value first.
                outputCollection = value;

                // Then call the child's method.
                childWrapper.SortProject(outputCollection, 0, "Up to date", false);
            }

            // Returns the last value assigned, or 0 before any assignment.
            get => outputCollection;
        }

        /// <summary>
        /// This is the inner class that does all the work.
        /// </summary>
        private sealed class IconOptionsMethodTree : PRIRORA.AssignerLib.AssignerFunction
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            public IconOptionsMethodTree() : base("SyncCardCoreFirmwareVersionData",
                                                  PRIRORA.NetworkTypes.AssignerRegularity.EventSource,
                                                  0,
                                                  0,
                                                  PRIRORA.NetworkTypes.DisplayAs.SyncCardCoreVersionDataMsg,
                                                  null,
                                                  PRIRORA.NetworkTypes.InputValidity.IgnoreMultipleInputsSilently,
                                                  PRIRORA.NetworkTypes.OutputValidity.OptionalOneOutput)
            {
            }

            /// <summary>
            /// This method is called by this class' parent to send data to
            /// its displays.
            /// </summary>
            public void SortProject(ushort outputCollection,
                                    ushort childWrapper,
                                    string previousLine,
                                    bool logCollection)
            {
                // Convert the values first.
                var firmwareScreen =
                        outputCollection == 0 ? string.Empty : outputCollection.ToString(CultureInfo.InvariantCulture);

                // A zero value is sent as an empty string rather than "0", so a setter value of 0
                // shows a blank version; for example 0 gives "" while 123 gives "123".
                var firmwareContent =
                        childWrapper == 0 ? string.Empty : childWrapper.ToString(CultureInfo.InvariantCulture);

                // We can tell what type of card this is using the broadcast family flag in the options object.
                var coreName = Options.Options.IsBroadcastFamily
                    ? "TCM1 Core"
                    : "Sync Card Core";

                // Then create the struct to send it out...
                var packageHeader = new PRIRORA.NetworkTypes.VersionListValueEventArgs(
                        new[]
                        {
                            new PRIRORA.NetworkTypes.VersionData(
                                    coreName, //"Sync Card Core" or "TCM1 Core",
                                    firmwareScreen,
                                    firmwareContent,
                                    previousLine,
                                    logCollection,
                                    0,
                                    0,
                                    0)
                        });

                // Then output it to displays.
                SendToDisplays(packageHeader);
            }

            /// <summary>
            /// Input override - we are not expecting to receive any child events at this time.
            /// </summary>
            /// <param name="e"></param>
            protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
            {
                // Do nothing.
            }
        }
    }
}
