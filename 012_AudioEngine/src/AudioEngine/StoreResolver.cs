/*
 * Base for handlers that decode DSP messages about Blacklight devices. A subclass's ViewServer
 * builds BlacklightDeviceStatus values and passes them to ConnectDatabase, which caches the latest
 * one per redundancy rank and port and announces it. Announcing first copies sample-rate status,
 * HC type and MAC address from the ComponentSerializer entry for that rank and port. It raises
 * BlacklightDeviceStatusChanged only if that entry exists and the device type is not null. When
 * the ComponentSerializer reports a change for a rank and port, the cached status is announced
 * again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using TraceSource = PRIRORA.Severity.SeverityTraceSource;

namespace AudioEngine
{
    internal abstract class StoreResolver
        : IAnnouncesBlacklightHardwareStatusChanges
    {

        /// <summary>
        /// This is the cache key. It has no equality override, so it uses default value-type
        /// equality, and two keys match when both rank and port match.
        /// </summary>
        internal struct SymbolCollection
        {
            private readonly RedundancyRank rank;
            private readonly int portNumber;

            public SymbolCollection(RedundancyRank rank, int portNumber)
            {
                this.rank = rank;
                this.portNumber = portNumber;
            }

            public RedundancyRank RedundancyRank
            {
                get { return rank; }
            }

            public int BlacklightPortNumber
            {
                get { return portNumber; }
            }
        }

        private readonly Dictionary<SymbolCollection, BlacklightDeviceStatus> statuses;

        private readonly ComponentSerializer hcStatusSource;

        private readonly DspConnections dspConnections;

        private readonly object statusLock = new object();

        private EventHandler<BlacklightDeviceStatusEventArgs> statusChanged;

        internal StoreResolver(DspConnections connections)
        {
            dspConnections = connections;
            statuses =
                new Dictionary<SymbolCollection, BlacklightDeviceStatus>();
            // dspConnections must be assigned first, because this line reads it through the
            // DspConnections property.
            hcStatusSource = new ComponentSerializer(DspConnections);
            // The handler is subscribed in the base constructor, before any subclass constructor
            // body runs; an early event finds the cache empty and is ignored.
            hcStatusSource.generatorInstance += OnHcStatusChanged;
        }

        internal abstract void ViewServer(DeviceConverter message);

        /// <summary>
        /// The number of BlacklightMic regulars, which StreamSerializer uses as the number of ports
        /// per message.
        /// </summary>
        public static readonly int parentUri = AssignerRegularityHelper.NumRegulars(AssignerRegularity.BlacklightMic);

        private static readonly TraceSource log =
            new TraceSource(@"AudioEngine.IO.BlacklightStatusPushHandler");

        protected DspConnections DspConnections
        {
            get { return dspConnections; }
        }

        protected void ConnectDatabase(BlacklightDeviceStatus status)
        {
            // The port index is converted with ToRegular, the same conversion UpdateHcInfo uses,
            // so the cache key and the ComponentSerializer lookup share one port numbering.
            var _bpi =
                AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightMic,
                                                   status.BlacklightPortIndex);
            var drr = status.DspCoreRedundancyRank;
            var key = new SymbolCollection(drr, _bpi);
            // Only the write is locked; announcing runs outside the lock, so event handlers never
            // run while the lock is held.
            lock (statusLock)
            {
                statuses[key] = status;
            }
            AnnounceStatus(status);
        }

        private void AnnounceStatus(BlacklightDeviceStatus status)
        {
            // UpdateHcInfo writes into the status object itself, which is the same object held in
            // the cache. Without HC data nothing further is logged or raised.
            if (!UpdateHcInfo(status))
                return;

            log.TraceInformation(@"DetermineAndAnnounceBlacklightStatus({0})",
                                 status);
            var _dt = status.DeviceType;
            if (_dt == null)
            {
                log.TraceEvent(TraceEventType.Error, 0,
                               @"DetermineAndAnnounceBlacklightStatus({0}) failed to determine BL device type.",
                               status);
                return;
            }

            log.TraceEvent(TraceEventType.Information, 0,
                "Sending Detected HC Device Type: {0} to listeners.",
                _dt.ToString());

            RaiseStatusChanged(new BlacklightDeviceStatusEventArgs(status));
        }

        internal SampleRateStatus OrderTreeNode(RedundancyRank rank, int port)
        {
            // Passes the port to GenerateAssembly as given, without the ToRegular conversion, and
            // returns null when there is no entry.
            return hcStatusSource.GenerateAssembly(rank, port)?.SampleRateStatus;
        }

        private bool UpdateHcInfo(BlacklightDeviceStatus status)
        {
            var drr = status.DspCoreRedundancyRank;
            var _bpi =
                AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightMic,
                                                   status.BlacklightPortIndex);
            var hcInfo = hcStatusSource.GenerateAssembly(drr, _bpi);
            if (hcInfo == null)
            {
                log.TraceEvent(TraceEventType.Error, 0,
                               @"Could not get a HcDeviceStatus for Blacklight port {0}",
                               _bpi);
                return false;
            }
            status.DanteSampleRateStatus = hcInfo.SampleRateStatus;
            status.HcType = hcInfo.HcDeviceType;
            status.MacAddress = hcInfo.MacAddress;
            return true;
        }

        private void OnHcStatusChanged(object sender, ImageDictionary e)
        {
            BlacklightDeviceStatus _value;
            lock (statusLock)
            {
                // A change for a rank and port with no cached status is ignored, so nothing is
                // announced until a DSP message has supplied one.
                if (!statuses.TryGetValue(e.RankAndPort, out _value))
                    return;
            }

            if (_value != null)
                AnnounceStatus(_value);
        }

        public event EventHandler<BlacklightDeviceStatusEventArgs> BlacklightDeviceStatusChanged
        {
            add
            {
                EventHandler<BlacklightDeviceStatusEventArgs> _original;
                // The list is updated without a lock: the loop combines the handler with the
                // current list and publishes it with CompareExchange. If another thread changed
                // the field in between, the exchange fails and the loop retries with the new list.
                do
                {
                    _original = statusChanged;
                    var _newEvent = (EventHandler<BlacklightDeviceStatusEventArgs>)Delegate.Combine(_original, value);
                    if (ReferenceEquals(Interlocked.CompareExchange(ref statusChanged, _newEvent, _original),
                                        _original))
                        break;
                } while (true);
            }
            remove
            {
                EventHandler<BlacklightDeviceStatusEventArgs> _original;
                do
                {
                    _original = statusChanged;
                    var _newEvent = (EventHandler<BlacklightDeviceStatusEventArgs>)Delegate.Remove(_original, value);
                    if (ReferenceEquals(Interlocked.CompareExchange(ref statusChanged, _newEvent, _original),
                                        _original))
                        break;
                } while (true);
            }
        }

        private void RaiseStatusChanged(BlacklightDeviceStatusEventArgs e)
        {
            // The ?. operator reads the field once, so an unsubscribe on another thread cannot
            // null it between the check and the call; handlers run on the calling thread.
            statusChanged?.Invoke(this, e);
        }

        internal class ImageDictionary : EventArgs
        {
            private readonly SymbolCollection rankAndPort;

            public ImageDictionary(SymbolCollection rankAndPort)
            {
                this.rankAndPort = rankAndPort;
            }

            public ImageDictionary(RedundancyRank rank, int port)
            {
                this.rankAndPort = new SymbolCollection(rank, port);
            }

            public SymbolCollection RankAndPort
            {
                get { return rankAndPort; }
            }
        }
    }
}
