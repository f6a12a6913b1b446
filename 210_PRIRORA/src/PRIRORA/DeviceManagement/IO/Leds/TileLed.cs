/*
 * Base for one LED on a tile that stores the requested main and alternate colour and brightness,
 * the flash or pulse status and a backlit flag, and forwards changes through send hooks. Each
 * property setter takes m_lockObject, compares the new value with the stored one and calls its
 * Send method only when they differ, so repeated identical assignments send nothing. Resend
 * instead pushes all six values with forceSend set. Subclasses must supply SendLedStatus and
 * SupportsVariableBrightness and may override the other hooks, which do nothing by default.
 */
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace PRIRORA.DeviceManagement.IO.Leds
{
    public abstract class TileLed : TileOutput, ILed
    {
        /// <summary>
        /// Byte codes for the LED mode; GetTileLedValueFromLedStatus converts LedStatus into these
        /// values.
        /// </summary>
        public enum TileLedState : byte
        {
            TileLedOff = 0,
            TileLedOn = 1,
            TileLedFlash = 2,
            TileLedFlashFast = 3,
            TileLedPulse = 4,
            TileLedPulseFast = 5
        }

        /// <summary>
        /// Starts with both colours NotSet, status Off, main brightness at the 100 percent maximum
        /// and alternate brightness at 0. No Send hook runs here, so nothing reaches the device
        /// until a setter changes a value or Resend is called.
        /// </summary>
        protected TileLed(PriroraDevice tile, int num)
            : base(tile, num)
        {
            mainColour = altColour = LedColourType.NotSet;
            ledStatus = LedStatus.Off;
            mainBrightnessPercentage = GlobalLedBrightnessMaximum; //default at 100%
            altBrightnessPercentage = 0.0; //default at 0% 
        }

        /// <summary>
        /// Shared by all instances. At SourceLevels.Warning, the clamping warnings and the
        /// unsupported-status error are emitted, and lower-level events are filtered out.
        /// </summary>
        static SeverityTraceSource trace = new SeverityTraceSource("TileLed", SourceLevels.Warning);

        protected abstract void SendLedStatus(bool forceSend = false);

        public abstract bool SupportsVariableBrightness { get; }
        const float GlobalLedBrightnessMaximum = 100f;

        LedAssignerOutputHandler assignerOutputHandler;
        protected LedAssignerOutputHandler AssignerOutputHandler
        {
            get { return assignerOutputHandler; }
            private set { assignerOutputHandler = value; }
        }

        bool HasAssignerOutputHandler()
        {
            return AssignerOutputHandler != null;
        }

        const float GlobalLedBrightnessMinimum = 0.0f;

        public virtual void SetAssignerOutputHandler(LedAssignerOutputHandler ledHandler)
        {
            AssignerOutputHandler = ledHandler;
        }

        /// <summary>
        /// Without a handler the flag is dropped rather than stored here; SetLockMode below behaves
        /// the same way.
        /// </summary>
        public void SetTestMode(bool inTestmode)
        {
            if (HasAssignerOutputHandler())
            {
                AssignerOutputHandler.InTestMode = inTestmode;
            }
        }

        public void SetLockMode(bool inLockMode)
        {
            if (HasAssignerOutputHandler())
            {
                AssignerOutputHandler.InLockMode = inLockMode;
            }
        }

        /// <summary>
        /// Nullable so that the first assignment always counts as a change: null compared with true
        /// or false is unequal, so the backlight state is sent even when false is assigned first.
        /// The getter reports false until then.
        /// </summary>
        bool? displayAsBacklit;
        public bool DisplayAsBacklit
        {
            get { return displayAsBacklit.GetValueOrDefault(); }
            set
            {
                lock (m_lockObject)
                {
                    if (value != displayAsBacklit)
                    {
                        displayAsBacklit = value;
                        SendBacklightState();
                    }
                }
            }
        }

        LedColourType mainColour;
        public LedColourType MainColour
        {
            get
            {
                return mainColour;
            }
            set
            {
                lock (m_lockObject)
                {
                    if (value != mainColour)
                    {
                        mainColour = value;
                        SendMainColour();
                    }
                }
            }
        }

        double mainBrightnessPercentage;

        /// <summary>
        /// Clamps to the range 0 to 100 and logs a warning when it has to; for example, 150 becomes
        /// 100 and -5 becomes 0.
        /// </summary>
        private double LimitPercentage(double percentage)
        {
            if (percentage > GlobalLedBrightnessMaximum)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, string.Format("TileLed trying to set percentage {0}. Limiting to 100", percentage));
                percentage = GlobalLedBrightnessMaximum;
            }

            if (percentage < 0)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, string.Format("TileLed trying to set percentage {0}. Limiting to 0", percentage));
                percentage = 0;
            }
            return percentage;
        }

        public double MainBrightnessPercentage
        {
            get
            {
                return mainBrightnessPercentage;
            }
            set
            {
                // Clamping runs before the comparison and outside the lock, so assigning 150 while
                // already at 100 counts as no change and sends nothing.
                var newValue = LimitPercentage(value);
                lock (m_lockObject)
                {
                    if (newValue != mainBrightnessPercentage)
                    {
                        mainBrightnessPercentage = newValue;
                        SendMainBrightness();
                    }
                }
            }
        }

        LedColourType altColour;
        public LedColourType AltColour
        {
            get
            {
                return altColour;
            }
            set
            {
                lock (m_lockObject)
                {
                    if (value != altColour)
                    {
                        altColour = value;
                        SendAltColour();
                    }
                }
            }
        }

        double altBrightnessPercentage;
        public double AltBrightnessPercentage
        {
            get
            {
                return altBrightnessPercentage;
            }
            set
            {
                var newValue = LimitPercentage(value);
                lock (m_lockObject)
                {
                    if (newValue != altBrightnessPercentage)
                    {
                        altBrightnessPercentage = newValue;
                        SendAltBrightness();
                    }
                }
            }
        }

        LedStatus ledStatus;
        public LedStatus LedStatus
        {
            get { return ledStatus; }
            set
            {
                lock (m_lockObject)
                {
                    if (value != ledStatus)
                    {
                        ledStatus = value;
                        SendLedStatus();
                    }
                }
            }
        }

        /// <summary>
        /// Sends every value with forceSend true under a single hold of the lock, so no setter can
        /// change a value partway through and the six sends form a consistent set.
        /// </summary>
        public override void Resend()
        {
            lock (m_lockObject)
            {
                SendMainColour(true);
                SendAltColour(true);
                SendMainBrightness(true);
                SendAltBrightness(true);
                SendLedStatus(true);
                SendBacklightState(true);
            }
        }

        /// <summary>
        /// Maps each LedStatus to its TileLedState byte; any status outside the six handled ones
        /// yields Off and traces an error instead of throwing.
        /// </summary>
        public static byte GetTileLedValueFromLedStatus(LedStatus status)
        {
            byte value;
            switch (status)
            {
                case LedStatus.Off:
                    value = (byte) TileLedState.TileLedOff;
                    break;
                case LedStatus.On:
                    value = (byte) TileLedState.TileLedOn;
                    break;
                case LedStatus.Flash:
                    value = (byte) TileLedState.TileLedFlash;
                    break;
                case LedStatus.FastFlash:
                    value = (byte) TileLedState.TileLedFlashFast;
                    break;
                case LedStatus.Pulse:
                    value = (byte) TileLedState.TileLedPulse;
                    break;
                case LedStatus.FastPulse:
                    value = (byte) TileLedState.TileLedPulseFast;
                    break;
                default:
                    value = (byte) TileLedState.TileLedOff;
                    trace.TraceEvent(TraceEventType.Error, "GetLedValueFromLedStatus called with unsupported LedStatus {0}", status);
                    break;
            };
            return value;
        }

        /// <summary>
        /// The default hooks do nothing, so a subclass that does not override one never transmits
        /// that property. Within this class, forceSend is true only when Resend makes the call; the
        /// setters pass the default false.
        /// </summary>
        protected virtual void SendAltColour(bool forceSend = false) {}

        protected virtual void SendMainColour(bool forceSend = false) {}

        protected virtual void SendMainBrightness(bool forceSend = false) {}

        protected virtual void SendAltBrightness(bool forceSend = false) {}

        protected virtual void SendBacklightState(bool forceSend = false) {}

    }
}
