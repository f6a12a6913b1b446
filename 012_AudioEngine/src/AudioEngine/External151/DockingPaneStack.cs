namespace AudioEngine.External151
{
    using System;
    using System.Diagnostics;
    using System.IO;

    using PRIRORA.Blacklight;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Models a collection of firmware revision update I/O channels.
    /// </summary>
    internal class DockingPaneStack
    {
        /// <summary>
        /// The firmware folder name
        /// </summary>
        public const string nextPropStore = "Firmware151";

        /// <summary>
        /// The primary firmware version file name
        /// </summary>
        public const string syncObjectCache = "Firmware151_version.txt";

        /// <summary>
        /// The primary firmware image file name
        /// </summary>
        public const string activeManager = "Firmware151.pof";

        /// <summary>
        /// The audio-over-IP firmware version file name
        /// </summary>
        public const string wrapperDisposed = "Firmware151Dante_version.txt";

        /// <summary>
        /// The audio-over-IP firmware image file name
        /// </summary>
        public const string firstName = "Firmware151Dante.dnt";

        /// <summary>
        /// The trace source
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("External151CardFirmwareController", SourceLevels.Verbose, true, false);

        /// <summary>
        /// The port pairs, one per blacklight card
        /// </summary>
        private readonly GroupInvoker[] portPairs;

        /// <summary>
        /// The required firmware version
        /// </summary>
        private static uint requiredVersion;

        /// <summary>
        /// Initializes a new instance of the <see cref="DockingPaneStack" /> class.
        /// </summary>
        /// <param name="card">
        /// The card interface.
        /// </param>
        public DockingPaneStack(EmulatorInfo card)
        {
            // The version is read once, when the object is built, and kept in a static; building
            // another instance reads the file again and overwrites it for all users.
            RequiredVersion = ReadRequiredVersion();

            // One port pair is made per special-function regular, and card indexes from status
            // events are checked against this count.
            var count = AssignerRegularityHelper.NumRegulars(AssignerRegularity.m2060SpecialFunction);
            this.portPairs = new GroupInvoker[count];
            for (var index = 0; index < count; ++index)
            {
                this.portPairs[index] = new GroupInvoker(index);
            }
            // Subscribed last, so a status event cannot arrive before the port pairs exist.
            card.BlacklightStatusChanged += this.OnBlacklightStatusChanged;
        }

        /// <summary>
        /// Gets the required firmware version
        /// </summary>
        public static uint RequiredVersion
        {
            get
            {
                return requiredVersion;
            }

            private set
            {
                requiredVersion = value;
            }
        }

        /// <summary>
        /// The Blacklight listener function.
        /// </summary>
        /// <param name="blacklight">
        /// The Blacklight (sender).
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnBlacklightStatusChanged(object blacklight, BlacklightStatusEventArgs e)
        {
            var cardIndex = e.BlacklightCardIndex;
            // Indexes at or above the number of port pairs are logged and dropped rather than
            // indexed.
            if (cardIndex < this.portPairs.Length)
            {
                this.portPairs[cardIndex].QuoteReference(e);
            }
            else
            {
                Log.TraceEvent(TraceEventType.Error, 0, "External151CardFirmwareController - blacklight card index {0} out of range", cardIndex);
            }
        }

        /// <summary>
        /// The firmware version number
        /// </summary>
        /// <returns>
        /// The firmware version number
        /// </returns>
        private static uint ReadRequiredVersion()
        {
            // 0 is returned when update files are turned off, when the file has no second line,
            // and on any read or parse failure.
            var version = 0U;

            if (ProcessUtil.AccessUpdateFiles)
            {
                var path = Path.Combine(ProcessUtil.ExecutableDirectory, nextPropStore, syncObjectCache);

                try
                {
                    using (var reader = new StreamReader(path))
                    {
                        // The first line is skipped; the version is expected on the second line.
                        reader.ReadLine();
                        var line = reader.ReadLine();
                        if (line != null)
                        {
                            // uint.Parse uses the current culture and throws on text that is not a
                            // number; the catch below turns that into version 0.
                            version = uint.Parse(line);
                        }
                    }
                }

                catch (Exception e)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", path, e.Message);
                    version = 0;
                }
            }

            return version;
        }

        /// <summary>
        /// The disassociates from change events.
        /// </summary>
        internal void GenerateDockingPane()
        {
            // Tells every port pair to detach from change events; the card subscription made in
            // the constructor is not removed here.
            foreach (var portPair in this.portPairs)
            {
                portPair.DisconnectAspect();
            }
        }
    }
}
