/*
 * Adds a TRACE console command that toggles tracing of received control, monitoring and metering
 * messages on the diagnostic ConMon client. Each message kind has a MessageTracer holding a switch
 * argument and a pair of actions that attach or detach a static handler on the matching client
 * event. The handler resolves the sending device's name and writes the event to the trace at
 * Verbose level. If no client exists when the command is built, it waits for the provider's
 * ClientAvailable event and takes the client then.
 */
using System;
using System.Linq;
using System.Text;
using SolteRen;
using SolteRen.Browsing;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;
using Client = PRIRORA.DanteDotNet.ConMon.Client;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class TraceCommand : Command
    {
        /// <summary>
        /// Null until a client exists; ConfigureTracing refuses to toggle anything while it is
        /// null.
        /// </summary>
        private Client targetClient;

        /// <summary>
        /// The handlers referenced here are static because a field initializer cannot use instance
        /// members. Using the same static method group in both actions also lets -= remove exactly
        /// the delegate that += added.
        /// </summary>
        private readonly MessageTracer[] tracers =
        {
            new MessageTracer("control", 'c')
            {
                Subscribe = tracedClient => tracedClient.ReceivedControlMessage += OnControlMessage,
                Unsubscribe = tracedClient => tracedClient.ReceivedControlMessage -= OnControlMessage
            },
            new MessageTracer("monitoring", 'm')
            {
                Subscribe = tracedClient => tracedClient.ReceivedMonitoringMessage += OnMonitoringMessage,
                Unsubscribe = tracedClient => tracedClient.ReceivedMonitoringMessage -= OnMonitoringMessage
            },
            new MessageTracer("metering", 'e')
            {
                Subscribe = tracedClient => tracedClient.ReceivedMeteringMessage += OnMeteringMessage,
                Unsubscribe = tracedClient => tracedClient.ReceivedMeteringMessage -= OnMeteringMessage
            }
        };

        internal TraceCommand()
        {
            targetClient = DiagnosticClientProvider.Instance.Client;
            if (targetClient == null)
            {
                // Subscribes only when no client is present yet; OnClientAvailable removes this
                // handler after its first call.
                DiagnosticClientProvider.Instance.ClientAvailable += OnClientAvailable;
            }
        }

        private static void OnControlMessage(object sender, ControlMessageEventArgs e)
        {
            var deviceName = GetSourceDeviceName(e.Message.Head);
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "{0} sent {1}", (object) deviceName,
                (object) e);
        }

        private static void OnMonitoringMessage(object sender, MonitoringMessageEventArgs e)
        {
            var deviceName = GetSourceDeviceName(e.Message.Head);
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "{0} sent {1}", (object) deviceName,
                (object) e);
        }

        private static void OnMeteringMessage(object sender, MeteringMessageEventArgs e)
        {
            var deviceName = GetSourceDeviceName(e.MeteringMessage.Head);
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "{0} sent {1}", (object) deviceName,
                (object) e);
        }

        /// <summary>
        /// Scans every valid device for one whose id equals the message's source id, and returns
        /// the first match's name, or the text unknown device when none matches.
        /// </summary>
        public static string GetSourceDeviceName(MessageHead head)
        {
            var matcher = new DeviceIdMatcher();
            PriroraAssert.Assert(head != null);
            matcher.deviceId = head.SourceDeviceId;
            var device = Device.GetAllValidDevices().FirstOrDefault(matcher.Matches);
            if (device == null)
            {
                return "unknown device";
            }
            return device.Name;
        }

        /// <summary>
        /// The sender is cast to the provider, so the event must be raised by a
        /// DiagnosticClientProvider.
        /// </summary>
        private void OnClientAvailable(object sender, EventArgs e)
        {
            var provider = (DiagnosticClientProvider) sender;
            provider.ClientAvailable -= OnClientAvailable;
            targetClient = provider.Client;
        }

        /// <summary>
        /// Builds one switch argument per tracer from its letter and name, so the set of switches
        /// follows the tracers array.
        /// </summary>
        public override CmdBase Cmd => new Cmd("TRACE",
            "Configure tracing of RX ConMon messages to " + Trace.Name +
            "; omit all args to see tracing configuration.", ConfigureTracing,
            tracers.Select(tracer => tracer.CreateArgument()).ToArray());

        /// <summary>
        /// With no switches given, the command prints each tracer's state. Otherwise each selected
        /// tracer flips its own flag, so giving the control switch turns control tracing on, and
        /// giving it again in a later run turns it off.
        /// </summary>
        private void ConfigureTracing(UserArgumentValues args)
        {
            var matcher = new ArgumentMatcher();
            matcher.args = args;
            if (targetClient == null)
            {
                Console.WriteLine("Error: no client to target for tracing.");
            }
            else
            {
                var selected = tracers.Where(matcher.IsPresent).ToArray();
                if (selected.Length == 0)
                {
                    PrintTracingConfiguration();
                    return;
                }
                foreach (var tracer in selected)
                {
                    tracer.Toggle(targetClient);
                }
            }
        }

        private void PrintTracingConfiguration()
        {
            foreach (var tracer in tracers)
            {
                Console.WriteLine(tracer);
            }
        }

        /// <summary>
        /// Keeps one on or off flag per message kind for the life of the command, so toggles build
        /// on earlier runs; Subscribe and Unsubscribe must be set before Toggle is called.
        /// </summary>
        private class MessageTracer
        {
            private readonly string name;
            private readonly char shortName;
            private bool tracing;
            private Action<Client> subscribe;
            private Action<Client> unsubscribe;

            public MessageTracer(string name, char shortName)
            {
                this.name = name;
                this.shortName = shortName;
            }

            private bool TracingState { get { return tracing; }
                set { tracing = value; }
            }

            /// <summary>
            /// Flips the flag first, then attaches on a change to true and detaches on a change to
            /// false, keeping the subscription in step with the flag.
            /// </summary>
            public void Toggle(Client client)
            {
                TracingState = !TracingState;
                if (TracingState)
                {
                    Subscribe(client);
                }
                else
                {
                    Unsubscribe(client);
                }
            }

            private string Description
            {
                get { return string.Format("Toggle tracing of {0} messages.", Name); }
            }

            public string Name { get { return name; }
            }

            public Argument CreateArgument()
            {
                return new SwitchArgument(shortName, Name, Description);
            }

            public Action<Client> Subscribe { get { return subscribe; }
                set { subscribe = value; }
            }

            public Action<Client> Unsubscribe { get { return unsubscribe; }
                set { unsubscribe = value; }
            }

            /// <summary>
            /// Gives lines such as Tracing control: False for the configuration listing.
            /// </summary>
            public override string ToString()
            {
                return new StringBuilder().Append("Tracing ").Append(Name).Append(": ").Append(TracingState).ToString();
            }
        }

        /// <summary>
        /// Carries the wanted id into a predicate method for FirstOrDefault; a device whose id is
        /// null never matches.
        /// </summary>
        private sealed class DeviceIdMatcher
        {
            public DeviceId deviceId;

            public DeviceIdMatcher()
            {
            }

            public bool Matches(Device device)
            {
                var id = device.SafelyGetDeviceId();
                return id != null && id.Equals(deviceId);
            }
        }

        /// <summary>
        /// Matches tracers by their long name, the same name CreateArgument uses for the switch, so
        /// lookup and definition stay aligned.
        /// </summary>
        private sealed class ArgumentMatcher
        {
            public UserArgumentValues args;

            public ArgumentMatcher()
            {
            }

            public bool IsPresent(MessageTracer tracer)
            {
                return args.ArgumentIsPresent(tracer.Name);
            }
        }
    }
}
