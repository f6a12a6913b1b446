/*
 * Provides a TRACE console command that switches tracing on or off for received ConMon control,
 * monitoring and metering messages. Each message kind is a TracedMessageType holding a switch
 * letter, an on/off flag and two actions that attach or detach a static handler on the ConMon
 * client's event. The command builds one switch argument per kind. Running it toggles each given
 * switch, or prints every kind's state when no switch is given. Each handler resolves the sending
 * device's name and writes the message at Verbose level.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using SolteRen;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using SolteRen.ConMon;
using PRIRORA.UtilsLib;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System.Diagnostics;


    internal sealed class FileTypeSymbolSite : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
    {
        /// <summary>
        /// The order of this table sets the order of the command's switches, of toggling and of the
        /// printed configuration.
        /// </summary>
        private readonly TracedMessageType[] messageTypes = new[]
        {
            new TracedMessageType("control", 'c')
            {
                Subscribe     = () => DanteAPI.ConMonClient.ReceivedControlMessage += OnControlMessage,
                Unsubscribe   = () => DanteAPI.ConMonClient.ReceivedControlMessage -= OnControlMessage
            },
            new TracedMessageType("monitoring", 'm')
            {
                Subscribe     = () => DanteAPI.ConMonClient.ReceivedMonitoringMessage += OnMonitoringMessage,
                Unsubscribe   = () => DanteAPI.ConMonClient.ReceivedMonitoringMessage -= OnMonitoringMessage
            },
            new TracedMessageType("metering", 'e')
            {
                Subscribe     = () => DanteAPI.ConMonClient.ReceivedMeteringMessage += OnMeteringMessage,
                Unsubscribe   = () => DanteAPI.ConMonClient.ReceivedMeteringMessage -= OnMeteringMessage
            }
        };

        private static void OnControlMessage(object sender, ControlMessageEventArgs e)
        {
            string deviceName = IncreaseProject(e.Message.Head);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} sent {1}", deviceName, e);
        }

        private static void OnMonitoringMessage(object sender, MonitoringMessageEventArgs e)
        {
            string deviceName = IncreaseProject(e.Message.Head);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} sent {1}", deviceName, e);
        }

        private static void OnMeteringMessage(object sender, MeteringMessageEventArgs e)
        {
            string deviceName = IncreaseProject(e.MeteringMessage.Head);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} sent {1}", deviceName, e);
        }

        public static string IncreaseProject(MessageHead head)
        {
            PriroraAssert.Assert(head != null);
            DeviceId sourceId = head.SourceDeviceId;
            // Finds the sender by a linear scan of all valid devices, matching on the source id.
            // Devices whose id comes back null are skipped rather than compared.
            Device device = Device.GetAllValidDevices().FirstOrDefault(candidate =>
            {
                DeviceId id = candidate.SafelyGetDeviceId();
                return id != null && id.Equals(sourceId);
            });
            // When nothing matches, for example a device absent from the valid list, a fixed
            // placeholder keeps the trace line readable.
            if (device == null)
            {
                return "unknown device";
            }
            return device.Name;
        }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("TRACE",
                               "Configure tracing of RX ConMon messages to " + Trace.Name + "; omit all args to see tracing configuration.",
                               OnExecute,
                               messageTypes.Select(messageType => messageType.ToArgument()).ToArray()
                               );
            }
        }

        private void OnExecute(UserArgumentValues args)
        {
            // This check comes before any toggling or listing, because every Subscribe and
            // Unsubscribe action reaches DanteAPI.ConMonClient.
            if (!DanteAPI.ConMonClientExists)
            {
                Console.WriteLine("Error: no client to target for tracing.");
                return;
            }
            // Switches are picked in table order, not command-line order, and each present switch
            // toggles once.
            TracedMessageType[] selected = messageTypes.Where(messageType => args.ArgumentIsPresent(messageType.Name)).ToArray();
            if (selected.Length == 0)
            {
                ShowConfiguration();
                return;
            }
            foreach (TracedMessageType messageType in selected)
            {
                messageType.Toggle();
            }
        }

        private void ShowConfiguration()
        {
            foreach (TracedMessageType messageType in messageTypes)
            {
                Console.WriteLine(messageType);
            }
        }

        private class TracedMessageType
        {
            private readonly string name;
            private readonly char shortName;
            private bool TracingState
            {
                get
                {
                    return tracing;
                }
                set
                {
                    tracing = value;
                }
            }
            private bool tracing;
            private Action subscribe;
            private Action unsubscribe;

            public TracedMessageType(string name, char shortName)
            {
                this.name = name;
                this.shortName = shortName;
            }

            public void Toggle()
            {
                // The flag is flipped before acting. Starting from the default false, the first
                // toggle sets it and subscribes, and the next clears it and unsubscribes. The
                // handler stays attached while the flag is true, as long as these actions are
                // invoked only from here.
                TracingState = !TracingState;
                if (TracingState)
                {
                    Subscribe();
                    return;
                }
                Unsubscribe();
            }

            private string Description
            {
                get
                {
                    return string.Format( "Toggle tracing of {0} messages.", Name );
                }
            }

            public string Name
            {
                get
                {
                    return name;
                }
            }

            /// <summary>
            /// The short name becomes the switch letter, and Name becomes the long form that
            /// OnExecute looks up with ArgumentIsPresent.
            /// </summary>
            public Argument ToArgument()
            {
                return new SwitchArgument(shortName, Name, Description);
            }

            /// <summary>
            /// Assigned by the table's object initialisers. Toggle invokes the action without a
            /// null check, so every kind needs both actions set.
            /// </summary>
            public Action Subscribe
            {
                get
                {
                    return subscribe;
                }
                set
                {
                    subscribe = value;
                }
            }

            public Action Unsubscribe
            {
                get
                {
                    return unsubscribe;
                }
                set
                {
                    unsubscribe = value;
                }
            }

            public override string ToString()
            {
                // Produces a line such as "Tracing metering: True" from the Boolean flag.
                return new System.Text.StringBuilder().Append("Tracing ").Append(Name).Append(": ").Append(TracingState).ToString();
            }
        }
    }
}
