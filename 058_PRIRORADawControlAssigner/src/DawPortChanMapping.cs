using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.DawControl.Assigner
{
    public static class DawPortChanMapping
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DawPortChanMapping");
        private static readonly HashSet<AssignerRegularity> supportedRegularities = new HashSet<AssignerRegularity>
        {
            AssignerRegularity.PerDawChan,
            AssignerRegularity.PerDawControlMidiPort
        };

        public static bool IsSupportedDawControlConsoleRegularity(this AssignerRegularity regularity)
        {
            return supportedRegularities.Contains(regularity);
        }

        /// <summary>
        /// A DawControl regular is one channel of a port, so a port spans NumPortChannels regulars;
        /// a DawControlPort regular is a whole port.
        /// </summary>
        public static int GetRegularsPerPort(AssignerRegularity regularity)
        {
            // 1 channel (=daw input/output) is part of a port, so if regular is a channel within
            // a port, return how many channels a port has, else 1 (value for the port itself)
            int cPerPort;
            switch (regularity)
            {
                case AssignerRegularity.PerDawControlMidiPort:
                    cPerPort = 1;
                    break;
                case AssignerRegularity.PerDawChan:
                    cPerPort = DawProtocolHandler.NumPortChannels;
                    break;
                default:
                    cPerPort = 1;
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                        "GetRegularsPerPort called with non-DAW regularity {0}", regularity);
                    PriroraAssert.Assert(false);
                    break;
            }

            return cPerPort;
        }

        /// <summary>
        /// returns port num for a given regularity and regular. 
        /// If regularity was Port, returns that, otherwise calculates it (fill port with channel regs first)
        /// </summary>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        public static int GetPortNum(AssignerRegularity regularity, int regular)
        {
            int cPerPort = GetRegularsPerPort(regularity);
            // Channels fill a port before moving on; with 8 channels per port and a minimum of 1
            // on both ranges, regular 10 gives (10-1)/8+1 = port 2.
            int portNum = (regular - regularity.Min()) / cPerPort + AssignerRegularity.PerDawControlMidiPort.Min();
            if (portNum < AssignerRegularity.PerDawControlMidiPort.Min() ||
                portNum > AssignerRegularity.PerDawControlMidiPort.Max())
            {
                s_trace.TraceEvent(TraceEventType.Error, 0,
                    "GetPortNum calculated invalid port number {0} from regularity {1}, regular {2}.", portNum,
                    regularity, regular);
                // An out-of-range result is clamped to the first port after the assert, so a
                // release build still returns a usable port.
                portNum = AssignerRegularity.PerDawControlMidiPort.Min();
                PriroraAssert.Assert(false);
            }

            return portNum;
        }

        /// <summary>
        /// returns port channel for a given regularity and regular. 
        /// If regularity was Port, returns zero, otherwise calculates it (fill port with channel regs first)
        /// </summary>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        public static int GetPortChannel(AssignerRegularity regularity, int regular)
        {
            int cPerPort = GetRegularsPerPort(regularity);
            // With the same numbers, regular 10 gives (10-1)%8 = channel 1; a DawControlPort
            // regular always gives channel 0.
            int portChannel = (regular - regularity.Min()) % cPerPort;
            // A negative result comes only from a regular below the range minimum, because C#
            // remainder keeps the sign of the dividend.
            if (portChannel < 0 || portChannel >= cPerPort)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0,
                    "GetPortChannel calculated invalid portChannel {0} from regularity {1}, regular {2}.",
                    portChannel, regularity, regular);
                portChannel = 0;
                PriroraAssert.Assert(false);
            }

            return portChannel;
        }

        public static int GetRegular(AssignerRegularity regularity, int portNum, int portChannel)
        {
            int cPerPort = GetRegularsPerPort(regularity);
            // Inverse of GetPortNum and GetPortChannel: port 2, channel 1 with 8 channels and
            // minimums of 1 gives (2-1)*8+1+1 = 10.
            int regular = (portNum - AssignerRegularity.PerDawControlMidiPort.Min()) * cPerPort +
                portChannel + regularity.Min();
            if (regular < regularity.Min() || regular > regularity.Max())
            {
                s_trace.TraceEvent(TraceEventType.Error, 0,
                    "GetRegular calculated invalid regular {0} for {1} from port {2}, portChannel {3}.",
                    regular, regularity, portNum, portChannel);
                regular = regularity.Min();
                PriroraAssert.Assert(false);
            }

            return regular;
        }
    }
}
