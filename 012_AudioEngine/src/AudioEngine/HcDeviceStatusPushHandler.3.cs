/*
 * Registers for DSP message 88 and keeps an HcDeviceStatus for each pair of redundancy rank and
 * Blacklight port. The table is filled once in the constructor and only updated afterwards. Each
 * message is first checked for the expected port count, then read port by port in the order of
 * blacklightPorts. A DeviceStatusChanged event is raised for each entry whose type or sample rate
 * actually changed. GetDeviceStatus gives callers the same objects that incoming messages update.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

using Options;


namespace AudioEngine
{
    internal class HcDeviceStatusPushHandler
    {
        public HcDeviceStatusPushHandler(DspConnections dspConnections)
        {
            // The port list and the count come from two separate calls. The message check compares
            // against the count, while parsing walks the list.
            blacklightPorts = AssignerRegularityHelper.AllRegulars(AssignerRegularity.asrBlacklightPorts).ToArray();
            numBlacklightPorts     = AssignerRegularityHelper.NumRegulars(AssignerRegularity.asrBlacklightPorts);
            
            // Must be created before InitialiseDeviceStatuses, which asserts the table is empty
            // and fills it.
            deviceStatuses = new Dictionary<ResourceTree.ClientOptions, HcDeviceStatus>();
            InitialiseDeviceStatuses();
            
            // Registered last, so no message can arrive before the port list and table are ready.
            dspConnections.FreeEmulator(88, OnHcDeviceStatusMessage);
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("HcDeviceStatusPushHandler", SourceLevels.Verbose);

        /// <summary>
        /// Returns null for a rank or port not in the table, such as the second rank when redundant
        /// DSP support is off.
        /// </summary>
        public HcDeviceStatus GetDeviceStatus(RedundancyRank rank, int port)
        {
            ResourceTree.ClientOptions key = new ResourceTree.ClientOptions(rank, port);

            HcDeviceStatus status;
            if (this.deviceStatuses.TryGetValue(key, out status))
                return status;
            return null;
        }
        
        public event EventHandler<ResourceTree.StreamToken> DeviceStatusChanged;
        
        private void OnHcDeviceStatusMessage(CommandTree message)
        {
            RedundancyRank rank = message.FreeEmulator.DspRedundancyRank;
            
            // The first value is the port count. On a mismatch the whole message is dropped before
            // any port is read, so no status changes.
            if (message.DeleteAction() != numBlacklightPorts)
            {
                ((TraceSource)HcDeviceStatusPushHandler.trace).TraceEvent(TraceEventType.Error, 0, "Mismatch between number of Blacklight ports reported by the OCP and the number of ports expected.");
                return;
            }

            // Each port block is read in order: the type code, a second word passed on as the raw
            // bridge sample rate, then six MAC octets.
            foreach (Int32 port in blacklightPorts)
            {
                uint    devType = message.DeleteAction();
                HcDeviceType deviceType = TranslateDeviceType(devType);
                uint    featMsk = message.DeleteAction();

                MacAddress device = new MacAddress();
                for (int octet = 0; octet < MacAddress.NumOctets; octet++)
                    device.AddOctet(message.SortControl());

                ((TraceSource)HcDeviceStatusPushHandler.trace).TraceEvent(TraceEventType.Information, 0, String.Format("Received {0} for port {1}", device, port));

                ((TraceSource)HcDeviceStatusPushHandler.trace).TraceEvent(TraceEventType.Verbose, 0, String.Format("Received HC device type message code {0} " +
                                                                                   "from {1} which translates to HcDeviceType {2} for card {3}",
                                                                                   devType, rank, deviceType, port));

                ResourceTree.ClientOptions key = new ResourceTree.ClientOptions(rank, port);
                HcDeviceStatus status;

                // The port's fields have already been read at this point, so an unsupported rank
                // still leaves the reader at the next port's block.
                if (deviceStatuses.TryGetValue(key, out status))
                {
                    // A raw rate that cannot be translated becomes default(SampleRate), and that
                    // value is still stored.
                    if (status.Update(deviceType, TranslateSampleRate((int)featMsk, port)))
                        OnDeviceStatusChanged(rank, port);
                }
                else
                {
                    ((TraceSource)HcDeviceStatusPushHandler.trace).TraceEvent(TraceEventType.Error, 0, String.Format("Received HC device status message code {0} from unsupported rank/port ({1}, port {2})", devType, rank, port));
                }
            }
        }
        
        private void InitialiseDeviceStatuses()
        {
            PriroraAssert.Assert(deviceStatuses.Count == 0);

           // Entries for the second rank exist only when redundant DSP support is on. Every entry
           // starts as None with a fresh sample rate object.
           foreach (RedundancyRank rank in Options.Options.SupportsRedundantDsp ? new [] { RedundancyRank.First, RedundancyRank.Second }
                                                            : new [] { RedundancyRank.First })
           {
                foreach (Int32 p in blacklightPorts)
                {
                    ResourceTree.ClientOptions key = new ResourceTree.ClientOptions(rank, p);
                    deviceStatuses[key] = new HcDeviceStatus(HcDeviceType.None, new MutableSampleRateStatus());
                }
            }
        }

        /// <summary>
        /// Codes 0, 1 and 2 map directly. Codes 4 and 8 map to the bridge types only when bridge
        /// support is on, and to None otherwise. Any other code, such as 3, also gives None.
        /// </summary>
        private HcDeviceType TranslateDeviceType(UInt32 code)
        {
            switch (code) // NOTE: The values of DeviceType enumerations are powers of two.
            {
                case 0:                                  return HcDeviceType.None;
                case 1:                                  return HcDeviceType.ZenleLinBridge;
                case 2:                                  return HcDeviceType.ZenleLinBridgeSrc;

                case 4: return Options.Options.SupportsBlacklightBridge ? HcDeviceType.BlacklightBridge: HcDeviceType.None;
                case 8: return Options.Options.SupportsBlacklightBridge ? HcDeviceType.BlacklightBridgeSrc : HcDeviceType.None;
                default:                                 return HcDeviceType.None;
            }
        }
        
        private static SampleRate TranslateSampleRate(Int32 rawSampleRate, Int32 port)
        {
            SampleRate sampleRate;
            // The raw integer is cast straight to RawBridgeSampleRate, so values without a lookup
            // entry, such as 15, take the error path.
            if (!((RawBridgeSampleRate)rawSampleRate).TryGetSampleRate(out sampleRate))
            {
                ((TraceSource)HcDeviceStatusPushHandler.trace).TraceEvent(TraceEventType.Error, 0, "Received unsupported raw Blacklight II Bridge sample rate {0}.", rawSampleRate);
                return default(SampleRate);
            }

            ((TraceSource)HcDeviceStatusPushHandler.trace).TraceEvent(TraceEventType.Information, 0, "Receive sample rate {0} for Blacklight II Bridge on port {1}.", sampleRate, port);

            return sampleRate;
        }
        
        private void OnDeviceStatusChanged(RedundancyRank rank, int port)
        {
            // Copied to a local so that a handler removed after the null check cannot cause a null
            // call.
            EventHandler<ResourceTree.StreamToken> handler = DeviceStatusChanged;
            if (handler != null)
                handler(this, new ResourceTree.StreamToken(rank, port));
        }

        private readonly Int32[] blacklightPorts;
        private readonly Dictionary<ResourceTree.ClientOptions, HcDeviceStatus> deviceStatuses;
        private readonly Int32 numBlacklightPorts;
    }
}
