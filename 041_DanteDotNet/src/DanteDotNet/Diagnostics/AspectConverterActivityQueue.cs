/*
 * Provides a TRACE console command that turns tracing of control, monitoring and metering messages
 * received by the ConMon client on or off. Each message kind has a TraceSetting that holds its own
 * on/off flag and delegates that add or remove a handler on the matching client event. The
 * command's switch arguments are generated from those settings. Running the command toggles each
 * named setting, or prints every state when no switch is given. The handlers resolve the sending
 * device's name from the message head before tracing at Verbose level.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using SolteRen;
using SolteRen.Browsing;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class AspectConverterActivityQueue : Command
    {
        /// <summary>
        /// These settings belong to the command object and are the only record of whether each
        /// handler is attached. The lambdas read DanteAPI.ConMonClient when they are invoked, not
        /// when the array is built.
        /// </summary>
        private readonly TraceSetting[] traceSettings =
        {
            new TraceSetting("control", 'c') {
                Subscribe = () => DanteAPI.ConMonClient.ReceivedControlMessage += OnControlMessage,
                Unsubscribe = () => DanteAPI.ConMonClient.ReceivedControlMessage -= OnControlMessage
            },
            new TraceSetting("monitoring", 'm') {
                Subscribe = () => DanteAPI.ConMonClient.ReceivedMonitoringMessage += OnMonitoringMessage,
                Unsubscribe = () => DanteAPI.ConMonClient.ReceivedMonitoringMessage -= OnMonitoringMessage
            },
            new TraceSetting("metering", 'e') {
                Subscribe = () => DanteAPI.ConMonClient.ReceivedMeteringMessage += OnMeteringMessage,
                Unsubscribe = () => DanteAPI.ConMonClient.ReceivedMeteringMessage -= OnMeteringMessage
            }
        };

        private static void OnControlMessage(object sender, ControlMessageEventArgs e)
        {
            string deviceName = ExitConfig(e.Message.Head);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} sent {1}", deviceName, e);
        }

        private static void OnMonitoringMessage(object sender, MonitoringMessageEventArgs e)
        {
            string deviceName = ExitConfig(e.Message.Head);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} sent {1}", deviceName, e);
        }

        private static void OnMeteringMessage(object sender, MeteringMessageEventArgs e)
        {
            // Metering event arguments expose the message as MeteringMessage rather than Message.
            string deviceName = ExitConfig(e.MeteringMessage.Head);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} sent {1}", deviceName, e);
        }

        /// <summary>
        /// Maps a message head to a display name by scanning the valid devices for one whose id
        /// equals the head's source id. The first match wins, and "unknown device" is returned when
        /// none matches. The head must not be null.
        /// </summary>
        public static string ExitConfig(MessageHead head)
        {
            PriroraAssert.Assert(head != null);
            DeviceId sourceDeviceId = head.SourceDeviceId;
            Device device = Device.GetAllValidDevices().FirstOrDefault(candidate =>
            {
                DeviceId candidateId = candidate.SafelyGetDeviceId();
                // A device whose id cannot be obtained yields null and is skipped, not compared.
                return candidateId != null && candidateId.Equals(sourceDeviceId);
            });
            if (device == null) {
                return "unknown device";
            }

            return device.Name;
        }

        /// <summary>
        /// The switch arguments come from traceSettings, so a setting added to the array also gets
        /// a switch.
        /// </summary>
        public override CmdBase Cmd =>
            new Cmd(
                "TRACE",
                "Configure tracing of RX ConMon messages to " + Trace.Name +
                "; omit all args to see tracing configuration.", ExecuteTrace,
                traceSettings.Select(setting => setting.ToArgument()).ToArray());

        private void ExecuteTrace(UserArgumentValues args)
        {
            // Toggling needs a client to attach handlers to, so the command stops here without
            // one.
            if (!DanteAPI.ConMonClientExists) {
                Console.WriteLine("Error: no client to target for tracing.");
                return;
            }

            // Only the switches given on the command line are selected. For example, giving the
            // control and metering switches toggles those two and leaves monitoring unchanged.
            TraceSetting[] selected =
                traceSettings.Where(setting => args.ArgumentIsPresent(setting.Name)).ToArray();
            if (selected.Length == 0) {
                PrintTracingConfiguration();
                return;
            }

            // Each setting is flipped rather than set, so running the same switch again turns that
            // tracing back off.
            foreach (TraceSetting setting in selected) {
                setting.Toggle();
            }
        }

        private void PrintTracingConfiguration()
        {
            foreach (TraceSetting setting in traceSettings) {
                Console.WriteLine(setting);
            }
        }

        /// <summary>
        /// Holds the state for one message kind. isTracing starts false, which matches no handler
        /// being attached. Toggle flips it and then calls the matching delegate, so the flag and
        /// the subscription stay in step as long as only Toggle changes them.
        /// </summary>
        private class TraceSetting
        {
            private readonly string name;
            private readonly char switchChar;

            public TraceSetting(string name, char switchChar)
            {
                this.name = name;
                this.switchChar = switchChar;
            }

            private bool isTracing;

            private bool TracingState {
                get => isTracing;
                set => isTracing = value;
            }

            public void Toggle()
            {
                // The flag is flipped first, so its new value decides whether to attach or detach.
                TracingState = !TracingState;
                if (TracingState) {
                    Subscribe();
                }
                else {
                    Unsubscribe();
                }
            }

            private string Description => string.Format("Toggle tracing of {0} messages.", Name);

            public string Name => name;

            public Argument ToArgument()
            {
                return new SwitchArgument(switchChar, Name, Description);
            }

            private System.Action subscribe;

            public Action Subscribe
            {
                get => subscribe;
                set => subscribe = value;
            }

            private System.Action unsubscribe;

            public Action Unsubscribe
            {
                get => unsubscribe;
                set => unsubscribe = value;
            }

            /// <summary>
            /// Produces text such as "Tracing control: True", using bool's default formatting.
            /// </summary>
            public override string ToString()
            {
                return new StringBuilder().Append("Tracing ")
                                          .Append(Name)
                    .Append(": ")
                    .Append(TracingState)
                    .ToString();
            }
        }
    }
}
