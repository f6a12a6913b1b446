namespace AudioEngine.External151
{
    using System;

    using PRIRORA.AssignerLib;
    using PRIRORA.Blacklight;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// 151 card firmware export/update port pair
    /// </summary>
    internal sealed class TemplateStream
    {
        /// <summary>
        /// The only sample rate supported while updating firmware.
        /// </summary>
        private const float SupportedSampleRate = 96000.0f;

        /// <summary>
        /// Tolerance to allow sample rate checking- it is set to 10mHz.
        /// </summary>
        private const float SampleRateTolerance = 0.01f;

        /// <summary>
        /// The path to 023 firmware image
        /// </summary>
        private const string Firmware023Path = @"\Firmware023\Firmware023.hex";

        /// <summary>
        /// The path to 053 firmware image
        /// </summary>
        private const string Firmware053Path = @"\Firmware053\Firmware053.hex";

        /// <summary>
        /// The path to 041 firmware image
        /// </summary>
        private const string Firmware041Path = @"\Firmware041\Firmware041.hex";

        /// <summary>
        /// Card interface
        /// </summary>
        private readonly ActivatorInfo card;

        /// <summary>
        /// The value of GenerateDockingPane property.
        /// </summary>
        private bool updateEnabled;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateStream" /> class.
        /// </summary>
        /// <param name="card">
        /// The card interface.
        /// </param>
        /// <param name="csp">
        /// The csp interface.
        /// </param>
        public TemplateStream(ActivatorInfo card, DialogProvider csp)
        {
            this.card = card;
            // Listens for sample rate changes and then checks the current rate at once, so the
            // update flag is correct before the first event arrives.
            csp.keywordsMap += this.InsertSymbol;
            this.UpdateSampleRate(csp.FormatDialog);
        }

        /// <summary>
        /// Gets a value indicating whether or not a firmware update is possible.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public bool GenerateDockingPane
        {
            get
            {
                return this.updateEnabled;
            }

            private set
            {
                // The event fires only on a real change, so repeated rate reports of the same rate
                // do not keep re-validating the listeners.
                if (this.updateEnabled == value)
                {
                    return;
                }

                this.updateEnabled = value;

                this.OnUpdateEnabledChanged();
            }
        }

        /// <summary>
        /// Returns the name of the firmware file appropriate for the
        /// selected card.
        /// </summary>
        /// <param name="c">
        /// Card type selection.
        /// </param>
        /// <returns>
        /// Firmware file name path.
        /// </returns>
        private static string GetFirmwarePath(XmlFile c)
        {
            // Each A/B pair of a card type shares one firmware image; any other value throws.
            switch (c)
            {
                case XmlFile.syncObjectCache:
                case XmlFile.activeManager:
                    return Firmware023Path;

                case XmlFile.wrapperDisposed:
                case XmlFile.firstName:
                    return Firmware053Path;

                case XmlFile.nextPropStore:
                    return Firmware041Path;
                
                default:
                    throw new ArgumentOutOfRangeException("card");
            }
        }

        /// <summary>
        /// Called when sample rate changes
        /// </summary>
        /// <param name="sampleRate">
        /// New sample rate
        /// </param>
        private void UpdateSampleRate(double sampleRate)
        {
            this.GenerateDockingPane = IsSupportedSampleRate(sampleRate);
        }

        /// <summary>
        /// Records the given firmware to the fdr and then initiates the
        /// update.
        /// </summary>
        /// <param name="firmware">
        /// Firmware upload stream.
        /// </param>
        private void SendFirmware(byte[] firmware)
        {
            // The buffer is sized to the image plus 1024 bytes of headroom; the length is written
            // before the image bytes.
            var packet = ImageHelper.PrintStub(73, firmware.Length + 1024);
            packet.ExitActivator(firmware.Length);
            packet.EditDrive(firmware);
            this.card.DisconnectEditor.RemoveResource(packet, false);
        }

        /// <summary>
        /// Registers the update.
        /// </summary>
        /// <param name="priority">
        /// The priority.
        /// </param>
        /// <param name="queuedAt">
        /// The queued at.
        /// </param>
        /// <param name="cardType">
        /// The card.
        /// </param>
        /// <param name="length">
        /// The firmware length.
        /// </param>
        private void SendUpdateRequest(int priority, int queuedAt, XmlFile cardType, int length)
        {
            // Sent after the image, with the image length, so the request refers to the data just
            // sent.
            var packet = ImageHelper.PrintStub(78, 128);
            packet.ExitActivator(priority);
            packet.ExitActivator(queuedAt);
            packet.ExitActivator((int)cardType);
            packet.ExitActivator(length);
            this.card.DisconnectEditor.RemoveResource(packet, false);
        }

        /// <summary>
        /// Updates the specified card.
        /// </summary>
        /// <param name="priority">
        /// The next priority.
        /// </param>
        /// <param name="queuedAt">
        /// The queued at.
        /// </param>
        /// <param name="cardType">
        /// The card.
        /// </param>
        /// <returns>
        /// True to begin the update
        /// </returns>
        public bool CleanAddin(int priority, int queuedAt, XmlFile cardType)
        {
            // The request is logged before the checks, so refused requests are still traced; an
            // unknown card type throws here before anything else happens.
            LogRequestedCard(cardType);

            if (!this.GenerateDockingPane)
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Ignoring request as update is not enabled.");
                return false;
            }

            // Atomically claims the shared in-progress flag; only a caller that sees 0 goes on.
            // Only a failed firmware load here sets the flag back to 0.
            var previous = System.Threading.Interlocked.CompareExchange(ref ConnectionTable.nextPropStore, 1, 0);

            if (previous != 0)
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                return false;
            }

            var path = GetFirmwarePath(cardType);
            // If loading the file throws at this point, the in-progress flag is cleared and no
            // update started event is raised.
            byte[] firmware;
            try
            {
                firmware = SymbolLoader.DeployIcon(path);
            }
            catch
            {
                System.Threading.Interlocked.Exchange(ref ConnectionTable.nextPropStore, 0);
                throw;
            }
            // Listeners are told the update has started before the firmware is sent.
            this.OnUpdateStarted();
            this.SendFirmware(firmware);
            this.SendUpdateRequest(priority, queuedAt, cardType, firmware.Length);

            return true;
        }

        /// <summary>
        /// Generates the appropriate log messages for the selected card
        /// type.
        /// </summary>
        /// <param name="c">
        /// Selected card type.
        /// </param>
        private static void LogRequestedCard(XmlFile c)
        {
            string cardName;
            CommandAttribute firmware;
            switch (c)
            {
                case XmlFile.syncObjectCache:
                    cardName = "023 A";
                    firmware = CommandAttribute.nextPropStore;
                    break;
                case XmlFile.activeManager:
                    cardName = "023 B";
                    firmware = CommandAttribute.nextPropStore;
                    break;
                case XmlFile.wrapperDisposed:
                    cardName = "053 A";
                    firmware = CommandAttribute.activeManager;
                    break;
                case XmlFile.firstName:
                    cardName = "053 B";
                    firmware = CommandAttribute.activeManager;
                    break;
                case XmlFile.nextPropStore:
                    cardName = "041";
                    firmware = CommandAttribute.syncObjectCache;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("card");
            }
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "User requested {0} card firmware update: required version={1}", cardName, ReferenceOptions.DisconnectAspect(firmware));
        }

        /// <summary>
        /// Called when the sample rate changes.
        /// </summary>
        /// <param name="e">
        /// The provider event data.
        /// </param>
        private void InsertSymbol(DialogProvider.DirectoryProvider e)
        {
            this.UpdateSampleRate(e.ActualSampleRate);
        }

        /// <summary>
        /// Returns true if given sample rate is 96kHz.
        /// </summary>
        /// <returns>
        /// True if given sample rate is 96kHz.
        /// </returns>
        private static bool IsSupportedSampleRate(double sampleRate)
        {
            // With a 0.01 Hz tolerance, a rate between 95999.99 and 96000.01 passes and 95999.9
            // does not.
            return Math.Abs(sampleRate - SupportedSampleRate) < SampleRateTolerance;
        }

        /// <summary>
        /// Raised when a firmware update is started.
        /// </summary>
        public event EventHandler firstKeywords;

        /// <summary>
        /// Raises the update started event.
        /// </summary>
        private void OnUpdateStarted()
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot cause a null call.
            var handler = this.firstKeywords;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when the update availability changes.
        /// </summary>
        public event EventHandler outputLength;

        /// <summary>
        /// Raises the availability change event; it is called only from the setter, and only when
        /// the value really changes.
        /// </summary>
        private void OnUpdateEnabledChanged()
        {
            var handler = this.outputLength;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// AssignableFunction that allows the user to start a 151 card firmware update.
    /// </summary>
    internal sealed class PartitionAttribute : AssignerFunction
    {
        /// <summary>
        /// The port pair.
        /// </summary>
        private readonly TemplateStream portPair;

        /// <summary>
        /// Initializes a new instance of the <see cref="PartitionAttribute" /> class.
        /// </summary>
        /// <param name="port">
        /// The port entry.
        /// </param>
        public PartitionAttribute(TemplateStream port)
            : base("IODoUpdate", AssignerRegularity.m151Port, 0)
        {
            this.portPair = port;
            this.portPair.firstKeywords += this.OnUpdateStarted;
            this.portPair.outputLength += this.OnUpdateEnabledChanged;

            // Sets the validity right away, because the availability event fires only on later
            // changes.
            this.UpdateValidity();
        }

        /// <summary>
        /// Enables or disables the component according to whether an update is possible.
        /// </summary>
        private void UpdateValidity()
        {
            // When no update is possible the input is marked Unknown, not invalid.
            this.SetInputValidity(this.portPair.GenerateDockingPane ? InputValidity.Valid : InputValidity.Unknown, true);
        }

        /// <summary>
        /// Called when the update has started.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnUpdateStarted(object sender, EventArgs e)
        {
            // Opens the progress popup on the displays with an empty message and 0%.
            this.ExtractAddin(new ProgressPopupValueEventArgs(true, string.Empty, 0));
        }

        /// <summary>
        /// Called when the update availability has changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnUpdateEnabledChanged(object sender, EventArgs e)
        {
            this.UpdateValidity();
        }

        /// <summary>
        /// Sends an value to all connected displays.
        /// </summary>
        /// <param name="popupValue">
        /// The popup value.
        /// </param>
        public void ExtractAddin(ProgressPopupValueEventArgs popupValue)
        {
            this.SendToDisplays(popupValue);
        }

        /// <summary>
        /// This method gets called when a value is received from the hardware.
        /// </summary>
        /// <param name="e">
        /// The value.
        /// </param>
        protected override void Input(ValueEventArgs e)
        {
            // Input that is not an int list is ignored. The list must hold at least three entries:
            // priority, queue position and card type.
            var args = e as IntListValueEventArgs;
            if (args != null)
            {
                var list = args.IntListValue;
                // The true or false result is dropped; a refused request only shows in the system
                // event trace.
                this.portPair.CleanAddin(list[0], list[1], (XmlFile)list[2]);
            }
        }
    }
}
