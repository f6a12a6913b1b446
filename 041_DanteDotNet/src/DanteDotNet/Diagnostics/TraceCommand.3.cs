/*
 * Implements the TRACE console command, which toggles verbose tracing of received control,
 * monitoring and metering ConMon messages. Each message kind is a MessageTracer holding a switch
 * name and letter, an on/off flag and a pair of actions that attach or detach a static handler on
 * the client's matching event. The command's switch arguments are generated from the tracers.
 * Running it toggles each tracer whose switch was given, or prints every tracer's state when none
 * was. Each handler resolves the sender's device name from the message head before writing to
 * Trace.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class TraceCommand : Command
    {
        /// <summary>
        /// Each tracer pairs += with -= of the same static method, so the removal matches the
        /// delegate added earlier; switch letters are c, m and e.
        /// </summary>
        private readonly MessageTracer[] messageTracers =
            new MessageTracer[]
            {
                new MessageTracer("control", 'c')
                {
                    Subscribe = () => DanteAPI.ConMonClient.ReceivedControlMessage += OnControlMessage,
                    Unsubscribe =
                        () =>
                        DanteAPI.ConMonClient.ReceivedControlMessage -= OnControlMessage
                },
                new MessageTracer("monitoring", 'm')
                {
                    Subscribe = () => DanteAPI.ConMonClient.ReceivedMonitoringMessage += OnMonitoringMessage,
                    Unsubscribe =
                        () => DanteAPI.ConMonClient.ReceivedMonitoringMessage -= OnMonitoringMessage
                },
                new MessageTracer("metering", 'e')
                {
                    Subscribe = () => DanteAPI.ConMonClient.ReceivedMeteringMessage += OnMeteringMessage,
                    Unsubscribe = () => DanteAPI.ConMonClient.ReceivedMeteringMessage -= OnMeteringMessage
                }
            };

        private static void OnControlMessage(object sender, ControlMessageEventArgs args)
        {
            var deviceName = GetSourceDeviceName(args.Message.Head);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} sent {1}", deviceName, args);
        }

        private static void OnMonitoringMessage(object sender, MonitoringMessageEventArgs args)
        {
            var deviceName = GetSourceDeviceName(args.Message.Head);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} sent {1}", deviceName, args);
        }

        private static void OnMeteringMessage(object sender, MeteringMessageEventArgs args)
        {
            var deviceName = GetSourceDeviceName(args.MeteringMessage.Head);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} sent {1}", deviceName, args);
        }

        /// <summary>
        /// Scans all valid devices in order and returns the name of the first whose id equals the
        /// head's source id; devices whose id comes back null are skipped, and "unknown device" is
        /// returned when nothing matches.
        /// </summary>
        public static string GetSourceDeviceName(SolteRen.ConMon.MessageHead head)
        {
            PriroraAssert.Assert(head != null);
            SolteRen.DeviceId sourceDeviceId = head.SourceDeviceId;
            var device = Device.GetAllValidDevices().FirstOrDefault(candidate =>
            {
                SolteRen.DeviceId candidateId = candidate.SafelyGetDeviceId();
                return candidateId != null && candidateId.Equals(sourceDeviceId);
            });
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
                // The switch arguments are rebuilt from messageTracers on each access, so a tracer
                // added to the array also gets its switch here.
                return new Cmd("TRACE",
                               "Configure tracing of RX ConMon messages to " + Trace.Name +
                               "; omit all args to see tracing configuration.", ExecuteTrace,
                               messageTracers.Select(tracer => tracer.ToArgument()).ToArray());
            }
        }

        private void ExecuteTrace(PRIRORA.CmdInterp.UserArgumentValues values)
        {
            if (!DanteAPI.ConMonClientExists)
            {
                Console.WriteLine("Error: no client to target for tracing.");
                return;
            }

            // Each tracer is checked once by name, so a tracer toggles at most once per command
            // run.
            MessageTracer[] selected = messageTracers.Where(tracer => values.ArgumentIsPresent(tracer.Name)).ToArray();
            // With no switches the configuration is printed, and the loop below then has nothing
            // to toggle.
            if (selected.Length == 0)
            {
                ShowTracingConfiguration();
            }

            foreach (MessageTracer tracer in selected)
            {
                tracer.Toggle();
            }
        }

        private void ShowTracingConfiguration()
        {
            foreach (var tracer in messageTracers)
            {
                Console.WriteLine(tracer);
            }
        }

        private class MessageTracer
        {
            private readonly string name;
            private readonly char switchChar;
            private bool tracing;
            private Action subscribe;
            private Action unsubscribe;

            public MessageTracer(string name, char switchChar)
            {
                this.name = name;
                this.switchChar = switchChar;
            }

            private bool TracingState
            {
                get { return tracing; }

                set { tracing = value; }
            }

            /// <summary>
            /// tracing starts false, so the first toggle subscribes and the second unsubscribes;
            /// Subscribe and Unsubscribe must be assigned before this is called, since they are
            /// invoked without a null check.
            /// </summary>
            public void Toggle()
            {
                TracingState = !TracingState;
                if (TracingState)
                {
                    Subscribe();
                }
                else
                {
                    Unsubscribe();
                }
            }

            private string Description =>
                $"Toggle tracing of {Name} messages.";

            public string Name => name;

            public PRIRORA.CmdInterp.Argument ToArgument()
            {
                // The help text comes from Description, for example "Toggle tracing of control
                // messages." for the c switch.
                return new PRIRORA.CmdInterp.SwitchArgument(switchChar, Name, Description);
            }

            public Action Subscribe
            {
                get { return subscribe; }

                set { subscribe = value; }
            }

            public Action Unsubscribe
            {
                get { return unsubscribe; }

                set { unsubscribe = value; }
            }

            /// <summary>
            /// Produces lines such as "Tracing control: False", since Append writes the bool as
            /// True or False.
            /// </summary>
            public override String ToString()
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
