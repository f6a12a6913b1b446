using System;
using System.Diagnostics;
using System.Threading;

namespace AudioEngine
{
    /// <summary>
    /// Implementation of service interface that handles the update of firmware.
    /// </summary>
    internal sealed class TeltanexEditor
    {
        /// <summary>
        /// Upload is allowed only when the actual rate is within 0.01 of 96000. For example,
        /// 96000.005 passes but 95999.98 does not.
        /// </summary>
        const float minimumVersionSampleRate = 96000;
        const float sampleRateThreshold = 0.01f;

        /// <summary>
        /// Path to 023 firmware (when not disabled).
        /// </summary>
        const string firmware023Path = "\\Firmware023\\Firmware023.hex";

        /// <summary>
        /// Path to 053 firmware (when not disabled).
        /// </summary>
        const string firmware053Path = "\\Firmware053\\Firmware053.hex";

        /// <summary>
        /// Path to 041 firmware (when not disabled).
        /// </summary>
        const string firmware041Path = "\\Firmware041\\Firmware041.hex";

        /// <summary>
        /// Context provides access to stored data on the DSP.
        /// </summary>
        readonly ContextDictionary context;

        /// <summary>
        /// Provides access to stored firmware version data on the host.
        /// </summary>
        readonly EmulatorEventArgs firmwareVersionData;

        /// <summary>
        /// True if updates are currently enabled. This is set whenever the actual sample rate matches the required rate.
        /// </summary>
        bool updatesDisabled;

        /// <summary>
        /// Registered listeners for UpdateStatusMessage events.
        /// </summary>
        EventHandler updateStatusMessage;

        /// <summary>
        /// Registered listeners for AddEmptyNodes events.
        /// </summary>
        EventHandler addEmptyNodes;

        /// <summary>
        /// Initializes a new instance of the <see cref="TeltanexEditor"/> class.
        /// </summary>
        /// <param name="context">
        /// Provides access to DSP functions that allow communication with the hardware.
        /// </param>
        /// <param name="firmwareVersionData">
        /// Provides access to stored firmware version information for all connected 023, 041 and 053 devices.
        /// </param>
        /// <param name="sampleRateHandler">
        /// Provides access to the sample rate.
        /// </param>
        public TeltanexEditor(ContextDictionary context, EmulatorEventArgs firmwareVersionData, OptionsDesigner sampleRateHandler)
        {
            this.context = context;
            this.firmwareVersionData = firmwareVersionData;
            // Subscribe first and then read the current rate, so a rate change that happens
            // between the two steps still updates the flag.
            sampleRateHandler.urlList += SampleRateHandlerOnSampleRateChanged;
            // Sets the initial state. The event fires here only if the rate already matches,
            // because the field starts false.
            UpdateUpdatesDisabled(sampleRateHandler.FormatIcon);
        }

        /// <summary>
        /// The A and B cards of a type share one image file. An unknown card throws.
        /// </summary>
        static string CardNumToPath(MethodDictionary card)
        {
            switch (card)
            {
                case MethodDictionary.sessionPosition:
                case MethodDictionary.idInstance:
                    return firmware023Path;
                case MethodDictionary.userDataAvailable:
                case MethodDictionary.containerInstance:
                    return firmware053Path;
                case MethodDictionary.childHandler:
                    return firmware041Path;
                default:
                    throw new ArgumentOutOfRangeException("card");
            }
        }

        /// <summary>
        /// True only while the sample rate matches 96000. The setter raises firstOptions only when
        /// the value actually changes.
        /// </summary>
        public bool DisableNode
        {
            get
            {
                return updatesDisabled;
            }

            private set
            {
                if (updatesDisabled != value)
                {
                    updatesDisabled = value;
                    OnAddEmptyNodes();
                }
            }
        }

        void UpdateUpdatesDisabled(double sampleRate)
        {
            DisableNode = NeedShowSampleRate(sampleRate);
        }

        void UpdateFirmware(byte[] firmwareData)
        {
            // The buffer is sized to the image length plus 1024 bytes for the header. The length
            // is written before the bytes.
            var stream = PathDesigner.ShowDockingPane(73, firmwareData.Length + 1024);
            stream.HideXmlFile(firmwareData.Length);
            stream.AddDomain(firmwareData);
            stream.SearchPackage();
            context.DisconnectBookmark(stream, false);
        }

        /// <summary>
        /// Field order (flags, cpuId, card, arraySize) is the message layout and must not change.
        /// arraySize is the length of the image already sent.
        /// </summary>
        void SetDownloadFlags(int flags, int cpuId, MethodDictionary card, int arraySize)
        {
            var stream = PathDesigner.ShowDockingPane(78, 8192);
            stream.HideXmlFile(flags);
            stream.HideXmlFile(cpuId);
            stream.HideXmlFile((int)card);
            stream.HideXmlFile(arraySize);
            stream.SearchPackage();
            context.DisconnectBookmark(stream, false);
        }

        /// <summary>
        /// Returns false without sending anything if the rate is wrong or another update holds the
        /// in-progress flag. LogHost runs first, so an unknown card throws before any check.
        /// </summary>
        public bool UnregisterProcess(int flags, int cpuId, MethodDictionary card)
        {
            LogHost(card);

            if (!DisableNode)
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as update is not enabled.");
                return false;
            }

            // Atomically claims the flag. Only one caller can see 0 and go on, so two uploads
            // cannot overlap.
            var currentValue = Interlocked.CompareExchange(ref Memory.childHandler, 1, 0);
            if (currentValue != 0)
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
                return false;
            }

            try
            {
                var path = CardNumToPath(card);

                var backend = PathFactory.SearchServer(path);

                // Listeners are told before the image is sent.
                OnUpdateStatusMessage();

                // The image must go before the flags, because the flags message carries the image's
                // length.
                UpdateFirmware(backend);

                SetDownloadFlags(flags, cpuId, card, backend.Length);
            }
            catch
            {
                Interlocked.Exchange(ref Memory.childHandler, 0);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Logs an informational message indicating that we are updating a particular DSP card firmware.
        /// </summary>
        /// <param name="card">The DSP firmware being updated.</param>
        void LogHost(MethodDictionary card)
        {
            string cardNum;
            FunctionProvider firmwareType;

            switch (card)
            {
                case MethodDictionary.sessionPosition:
                    cardNum = "023 A";
                    firmwareType = FunctionProvider.childHandler;
                    break;
                case MethodDictionary.idInstance:
                    cardNum = "023 B";
                    firmwareType = FunctionProvider.childHandler;
                    break;
                case MethodDictionary.userDataAvailable:
                    cardNum = "053 A";
                    firmwareType = FunctionProvider.idInstance;
                    break;
                case MethodDictionary.containerInstance:
                    cardNum = "053 B";
                    firmwareType = FunctionProvider.idInstance;
                    break;
                case MethodDictionary.childHandler:
                    cardNum = "041";
                    firmwareType = FunctionProvider.sessionPosition;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("card");
            }

            // Logs the version stored on the host for this card type, not the card's current
            // version.
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                "User requested {0} card firmware update: required version={1}", cardNum,
                firmwareVersionData.AttachAssistant(firmwareType));
        }

        void SampleRateHandlerOnSampleRateChanged(OptionsDesigner.NetworkAttribute e)
        {
            UpdateUpdatesDisabled(e.ActualSampleRate);
        }

        static bool NeedShowSampleRate(double sampleRate)
        {
            return Math.Abs(sampleRate - minimumVersionSampleRate) < sampleRateThreshold;
        }

        /// <summary>
        /// Occurs when a UpdateStatusMessage event occurs on this service object.
        /// </summary>
        public event EventHandler namesList
        {
            // Lock-free add. The loop retries the compare-exchange until no other thread has
            // changed the list between the read and the swap.
            add
            {
                EventHandler current = updateStatusMessage;
                EventHandler nevVersion;
                do
                {
                    nevVersion = current;
                    EventHandler newValue = (EventHandler)Delegate.Combine(nevVersion, value);
                    current = Interlocked.CompareExchange(ref updateStatusMessage, newValue, nevVersion);
                }
                while (current != nevVersion);
            }

            // Same retry pattern as add, so concurrent removes are not lost.
            remove
            {
                EventHandler current = updateStatusMessage;
                EventHandler nevVersion;
                do
                {
                    nevVersion = current;
                    EventHandler newValue = (EventHandler)Delegate.Remove(nevVersion, value);
                    current = Interlocked.CompareExchange(ref updateStatusMessage, newValue, nevVersion);
                }
                while (current != nevVersion);
            }
        }

        /// <summary>
        /// Raises UpdateStatusMessage events.
        /// </summary>
        void OnUpdateStatusMessage()
        {
            // Copies the field to a local first, so a concurrent remove cannot null it between the
            // check and the call.
            var handler = updateStatusMessage;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when a AddEmptyNodes event occurs on this service object.
        /// </summary>
        public event EventHandler firstOptions
        {
            add
            {
                EventHandler current = addEmptyNodes;
                EventHandler nevVersion;
                do
                {
                    nevVersion = current;
                    EventHandler newValue = (EventHandler)Delegate.Combine(nevVersion, value);
                    current = Interlocked.CompareExchange(ref addEmptyNodes, newValue, nevVersion);
                }
                while (current != nevVersion);
            }

            remove
            {
                EventHandler current = addEmptyNodes;
                EventHandler nevVersion;
                do
                {
                    nevVersion = current;
                    EventHandler newValue = (EventHandler)Delegate.Remove(nevVersion, value);
                    current = Interlocked.CompareExchange(ref addEmptyNodes, newValue, nevVersion);
                }
                while (current != nevVersion);
            }
        }

        /// <summary>
        /// Raises AddEmptyNodes events.
        /// </summary>
        void OnAddEmptyNodes()
        {
            var handler = addEmptyNodes;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
