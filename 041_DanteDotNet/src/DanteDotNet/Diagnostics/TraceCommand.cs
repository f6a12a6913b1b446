/*
 * Lets the user switch Verbose tracing of received ConMon control, monitoring and metering
 * messages to Command.Trace on and off. Each MessageTracer holds a name, a switch character, an
 * on/off flag and two delegates that add or remove a static handler on the matching
 * DanteAPI.ConMonClient event. The Cmd property turns every tracer into a switch argument.
 * ConfigureTracing toggles each tracer whose switch the user gave, or prints every tracer's state
 * when none was given. Each handler looks up the sending device's name with GetDeviceName before
 * tracing the event arguments.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

using SolteRen;
using SolteRen.Browsing;
using SolteRen.ConMon;

using TraceEventType = System.Diagnostics.TraceEventType;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.UtilsLib;

    sealed class TraceCommand :
        Command
    {
        /// <summary>
        /// There is one entry per message kind. The names "control", "monitoring" and "metering"
        /// are also the keys that ConfigureTracing looks for among the parsed arguments.
        /// </summary>
        private readonly MessageTracer[] tracers = new[]
        {
            new MessageTracer(
                "control", 'c')
            {
                // The lambdas read DanteAPI.ConMonClient when they run, not when the tracer is
                // built. The handlers are static so that this field initializer can refer to them
                // without an instance.
                Subscribe = () =>
                    DanteAPI.ConMonClient.ReceivedControlMessage +=
                        OnControlMessage,
                Unsubscribe = () =>
                    DanteAPI.ConMonClient.ReceivedControlMessage -=
                        OnControlMessage,
            },
            new MessageTracer("monitoring", 'm')
            {
                Subscribe = () =>
                    DanteAPI.ConMonClient.ReceivedMonitoringMessage +=
                        OnMonitoringMessage,
                Unsubscribe = () =>
                    DanteAPI.ConMonClient.ReceivedMonitoringMessage -=
                        OnMonitoringMessage,
            },
            new MessageTracer("metering", 'e')
            {
                Subscribe = () =>
                    DanteAPI.ConMonClient.ReceivedMeteringMessage +=
                        OnMeteringMessage,
                Unsubscribe = () =>
                    DanteAPI.ConMonClient.ReceivedMeteringMessage -=
                        OnMeteringMessage,
            },
        };

        public TraceCommand()
        { }

        private static
        void
        OnControlMessage(
            Object     sender,
            ControlMessageEventArgs e)
        {
            // The message head identifies the source device; the whole event-args object is passed
            // as the second format value.
            string device = GetDeviceName(e.Message.Head);
            Command.Trace.TraceEvent(
                TraceEventType.Verbose,
                0,
                "{0} sent {1}",
                device,
                e);
        }

        private static
        void
        OnMonitoringMessage(
            Object     sender,
            MonitoringMessageEventArgs e)
        {
            string device = GetDeviceName(e.Message.Head);
            Command.Trace.TraceEvent(
                TraceEventType.Verbose,
                0,
                "{0} sent {1}",
                device,
                e);
        }

        private static
        void
        OnMeteringMessage(
            Object     sender,
            MeteringMessageEventArgs e)
        {
            // Metering events expose their message as MeteringMessage rather than Message, but are
            // traced the same way as the other two kinds.
            string device = GetDeviceName(e.MeteringMessage.Head);
            Command.Trace.TraceEvent(
                TraceEventType.Verbose,
                0,
                "{0} sent {1}",
                device,
                e);
        }

        public
        static
        string
        GetDeviceName(MessageHead head)
        {
            // A null head fails this assertion before SourceDeviceId is read.
            PriroraAssert.Assert(head != null);
            DeviceId deviceId = head.SourceDeviceId;
            // Searches all valid devices in turn and takes the first whose id equals the source
            // id. A device whose SafelyGetDeviceId returns null is skipped rather than compared,
            // and no match gives the literal "unknown device".
            Device matchedDevice = Device.GetAllValidDevices()
                                         .FirstOrDefault(device =>
                                         {
                                             DeviceId id = device.SafelyGetDeviceId();
                                             return id != null && id.Equals(deviceId);
                                         });
            return matchedDevice == null
                ? "unknown device"
                : matchedDevice.Name;
        }


        public override CmdBase Cmd
        {
            get
            {
                // The help text includes Command.Trace.Name. The arguments are rebuilt from
                // tracers on every get, while the on/off state stays in this instance's tracers
                // field.
                return new Cmd
                (
                    "TRACE",
                    "Configure tracing of RX ConMon messages to " + Command.Trace.Name + 
                    "; omit all args to see tracing configuration.",
                    ConfigureTracing,
                    tracers.Select(tracer => tracer.CreateArgument()).ToArray()
                );
            }
        }

        private void ConfigureTracing(UserArgumentValues args)
        {
            // Without a client there are no events to subscribe to, so the command stops before
            // any tracer is touched.
            if (!DanteAPI.ConMonClientExists)
            {
                Console.WriteLine("Error: no client to target for tracing.");
                return;
            }
            // Arguments are matched by tracer Name. Giving both the control and metering switches
            // toggles each of them on its own, so one that is already on turns off.
            var matchingCommands = tracers.Where(tracer => args.ArgumentIsPresent(tracer.Name))
                                             .ToArray();
            if (matchingCommands.Length == 0)
            {
                PrintTracingConfiguration();
            }
            else
            {
                foreach (var command in matchingCommands)
                {
                    command.ToggleTracing();
                }
            }
        }

        private void
        PrintTracingConfiguration()
        {
            foreach (var command in tracers)
            {
                Console.WriteLine(command);
            }
        }


        private class MessageTracer
        {
            private readonly string name;
            private readonly char switchChar;

            private bool tracingState;

            private Action subscribe;
            private Action unsubscribe;

            public
            MessageTracer(
                string name,
                char   switchChar)
            {
                this.name = name;
                this.switchChar    = switchChar;
            }

            private
            bool
            TracingState
            {
                get
                {
                    return tracingState;
                }
                set
                {
                    tracingState = value;
                }
            }

            public
            void
            ToggleTracing()
            {
                // The flag flips first and then decides the action: off to on subscribes, and on
                // to off unsubscribes. This keeps the flag and the subscription in step as long as
                // only this method changes them; toggling twice from off adds the handler and then
                // removes it.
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

            private
            string
            Description
            {
                get
                {
                    return string.Format(
                        "Toggle tracing of {0} messages.",
                        Name);
                }
            }

            public
            string
            Name
            {
                get
                {
                    return name;
                }
            }

            public
            Argument
            CreateArgument()
            {
                // For example, this yields switch 'c', name "control" and help text "Toggle
                // tracing of control messages.".
                return new SwitchArgument(
                    switchChar,
                    Name,
                    Description);
            }

            public
            Action
            Subscribe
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

            public
            Action
            Unsubscribe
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

            public
            override
            string
            ToString()
            {
                // Produces lines such as "Tracing control: True", because
                // StringBuilder.Append(bool) writes True or False.
                return new System.Text.StringBuilder()
                .Append("Tracing ").Append(Name).Append(": ").Append(TracingState)
                .ToString();
            }
        }
    }
}
