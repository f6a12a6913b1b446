/*
 * Implements the TRACE console command, which toggles tracing of the control, monitoring and
 * metering messages the ConMon client receives. Each TraceTarget pairs a switch argument with
 * actions that attach or detach one static handler on a client event, and it remembers whether it
 * is on. The handlers look up the sending device's name from the message head and write it, with
 * the event arguments, to Trace at Verbose level. Execute needs an existing client; with no
 * switches it prints each target's state, and otherwise it toggles every selected target.
 */
using System;
using System.Diagnostics;
using System.Linq;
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
    internal sealed class PackageAttribute : Command
    {
        public PackageAttribute()
        {
        }

        /// <summary>
        /// The three handlers differ only in the event they serve and where they read the message
        /// head from.
        /// </summary>
        private static void OnControlMessage(object sender, ControlMessageEventArgs args)
        {
            var deviceName = ReducePackage(args.Message.Head);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} sent {1}", deviceName,
                args);
        }

        private static void OnMonitoringMessage(object sender, MonitoringMessageEventArgs args)
        {
            var deviceName = ReducePackage(args.Message.Head);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} sent {1}", deviceName,
                args);
        }

        private static void OnMeteringMessage(object sender, MeteringMessageEventArgs args)
        {
            var deviceName = ReducePackage(args.MeteringMessage.Head);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} sent {1}", deviceName,
                args);
        }

        /// <summary>
        /// Scans all valid devices in order and returns the name of the first one whose id equals
        /// the head's source id, or "unknown device" when none matches.
        /// </summary>
        public static string ReducePackage(MessageHead head)
        {
            PriroraAssert.Assert(head != null);
            var sourceId = head.SourceDeviceId;
            var device = Device.GetAllValidDevices().FirstOrDefault(candidate =>
            {
                // Devices whose id can't be read give null and are skipped rather than compared.
                var candidateId = candidate.SafelyGetDeviceId();
                return candidateId != null && candidateId.Equals(sourceId);
            });
            if (device == null) return "unknown device";
            return device.Name;
        }

        /// <summary>
        /// Per-instance list whose names serve both as argument names in Cmd and as lookup keys in
        /// Execute, with the switches c, m and e.
        /// </summary>
        private readonly TraceTarget[] traceTargets = new TraceTarget[]
        {
            new TraceTarget("control", 'c')
            {
                Subscribe = () => DanteAPI.ConMonClient.ReceivedControlMessage +=
                    OnControlMessage,
                Unsubscribe = () =>
                    DanteAPI.ConMonClient.ReceivedControlMessage -=
                    OnControlMessage
            },
            new TraceTarget("monitoring", 'm')
            {
                Subscribe = () =>
                    DanteAPI.ConMonClient.ReceivedMonitoringMessage +=
                    OnMonitoringMessage,
                Unsubscribe = () =>
                    DanteAPI.ConMonClient.ReceivedMonitoringMessage -=
                    OnMonitoringMessage
            },
            new TraceTarget("metering", 'e')
            {
                Subscribe = () => DanteAPI.ConMonClient.ReceivedMeteringMessage +=
                    OnMeteringMessage,
                Unsubscribe = () =>
                    DanteAPI.ConMonClient.ReceivedMeteringMessage -=
                    OnMeteringMessage
            }
        };


        public override CmdBase Cmd =>
            new Cmd("TRACE", "Configure tracing of RX ConMon messages to " + Trace.Name +
                             "; omit all args to see tracing configuration.",
                Execute,
                traceTargets.Select(target => target.CreateArgument()).ToArray());

        private void Execute(
            UserArgumentValues args)
        {
            if (!DanteAPI.ConMonClientExists)
            {
                Console.WriteLine("Error: no client to target for " +
                                  "tracing.");
                return;
            }

            // A target is selected when its argument name is present among the parsed values.
            var selected = traceTargets.Where(target => args.ArgumentIsPresent(target.Name)).ToArray();
            if (selected.Length == 0)
            {
                PrintTracingState();
                return;
            }

            // Toggling rather than setting means repeating a command turns a trace back off:
            // running it twice with the control switch attaches and then detaches the control
            // handler.
            foreach (var target in selected) target.Toggle();
        }

        private void PrintTracingState()
        {
            foreach (var target in traceTargets) Console.WriteLine(target);
        }

        private class TraceTarget
        {
            private readonly string name;
            private readonly char switchCharacter;
            /// <summary>
            /// Starts false, so the first Toggle subscribes; the flag keeps attach and detach calls
            /// alternating, so this target never attaches its handler twice.
            /// </summary>
            private bool isTracing;
            private Action subscribe;
            private Action unsubscribe;

            public TraceTarget(string name, char switchCharacter)
            {
                this.name = name;
                this.switchCharacter = switchCharacter;
            }

            private bool TracingState
            {
                get { return isTracing; }
                set { isTracing = value; }
            }

            /// <summary>
            /// Subscribe and Unsubscribe must be set before this runs, because they are invoked
            /// directly.
            /// </summary>
            public void Toggle()
            {
                TracingState = !TracingState;
                if (TracingState)
                    Subscribe();
                else
                    Unsubscribe();
            }

            private string Description => string.Format("Toggle tracing of {0} messages.",
                Name);

            public string Name => name;

            public Argument CreateArgument()
            {
                return new SwitchArgument(switchCharacter, Name, Description);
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
            /// Prints, for example, "Tracing metering: False", using the boolean's default text.
            /// </summary>
            public override string ToString()
            {
                return "Tracing " + Name + ": " + TracingState;
            }
        }
    }
}
