/*
 * Base for handlers that turn Blacklight card status words into a device type and raise
 * BlacklightStatusChanged. A derived class registers DisconnectAspect for its message, parses each
 * card's lower and upper words and location, and calls DisableWindow. DisableWindow classifies
 * them and passes the result to QuoteReference. Assigning GenerateDockingPane registers this
 * object with the announcer, so the value must not be null. The event is stored in statusChanged
 * with lock-free add and remove.
 */
using System;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;

namespace AudioEngine
{
    public abstract class EmulatorInfo : IAnnouncesBlacklightHardwareStatusChanges
    {
        public const int nextPropStore = 32768;
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("BlacklightStatusPushHandler", SourceLevels.Information, true, false);
        protected readonly ActivatorInfo activeManager;
        private BlacklightDeviceTypeChangeAnnouncer announcer;
        private EventHandler<BlacklightStatusEventArgs> statusChanged;

        internal EmulatorInfo(ActivatorInfo activator)
        {
            activeManager = activator;
        }

        public static int UncheckMethod
        {
            get
            {
                // Number of cards a derived handler reads from each status message.
                return AssignerRegularityHelper.NumRegulars(AssignerRegularity.GpiMaxNumber);
            }
        }

        public BlacklightDeviceTypeChangeAnnouncer GenerateDockingPane
        {
            get
            {
                return announcer;
            }
            set
            {
                announcer = value;
                announcer.SetBlacklightHardwareStatusChangeAnnouncer(this);
            }
        }

        internal abstract void DisconnectAspect(PathList message);

        protected void DisableWindow(int cardIndex, uint lower, uint upper, RedundancyRank rank, int location = 1)
        {
            // Stays at 0 when lower is 0, and that value is still reported.
            BlacklightDeviceType deviceType = 0;
            Log.TraceInformation("Received Detected Device status message for card index: {0} | lower: {1} | upper: {2} | DspCoreRedundancyRank: {3} | Location: {4}", cardIndex, lower, upper, rank, (PRIRORA.AudioEngineLib.IO.DeviceLocation)location);
            // With lower 0 the result is 0, and any nonzero upper gives Rbus. With upper 0, lower
            // from 1 to 32767 gives Blacklight, and lower of 32768 or more gives an expansion type
            // chosen by location. For example, lower 40000, upper 0 and location 0 yields
            // Expansion2.
            if (lower != 0U)
            {
                if (upper == 0U)
                {
                    if (lower >= 32768U)
                    {
                        switch (location)
                        {
                            case 1:
                                deviceType = BlacklightDeviceType.Expansion1;
                                break;
                            case 0:
                                deviceType = BlacklightDeviceType.Expansion2;
                                break;
                            default:
                                string msg = string.Format("BlacklightStatusPushHandler received unknown device location '{0}' on index {1}", location, cardIndex);
                                // An expansion reading with any location other than 0 or 1 throws
                                // before the event is raised.
                                throw new Exception(msg);
                        }
                    }
                    else
                        deviceType = BlacklightDeviceType.Blacklight;
                }
                else
                    deviceType = BlacklightDeviceType.Rbus;
            }
            QuoteReference(cardIndex, lower, upper, deviceType, rank);
        }

        public event EventHandler<BlacklightStatusEventArgs> BlacklightStatusChanged
        {
            add
            {
                EventHandler<BlacklightStatusEventArgs> comparand;
                var value2 = statusChanged;
                // Retries until CompareExchange installs the combined delegate over an unchanged
                // field, so concurrent subscribers are not lost.
                do
                {
                    comparand = value2;
                    var value3 = comparand + value;
                    value2 = System.Threading.Interlocked.CompareExchange(ref statusChanged, value3, comparand);
                } while (value2 != comparand);
            }
            remove
            {
                EventHandler<BlacklightStatusEventArgs> comparand;
                var value2 = statusChanged;
                do
                {
                    comparand = value2;
                    var value3 = comparand - value;
                    value2 = System.Threading.Interlocked.CompareExchange(ref statusChanged, value3, comparand);
                } while (value2 != comparand);
            }
        }

        protected virtual void QuoteReference(int cardIndex, uint lower, uint upper, BlacklightDeviceType deviceType, RedundancyRank rank)
        {
            // Copied to a local so an unsubscribe between the check and the call cannot leave a
            // null delegate.
            var handler = statusChanged;
            if (handler != null)
                handler(this, new BlacklightStatusEventArgs
                {
                    DspCoreRedundancyRank = rank,
                    BlacklightCardIndex = cardIndex,
                    LowerVersion = lower,
                    UpperVersion = upper,
                    DeviceType = deviceType
                });
        }
    }
}
