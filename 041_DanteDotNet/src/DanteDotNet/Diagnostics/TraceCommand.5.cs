/*
 * Provides a TRACE command that toggles verbose tracing of received control, monitoring and
 * metering messages for one diagnostic client. Each TracingOption pairs a switch argument with
 * actions that attach or detach a static handler on the client's event. HandleCommand toggles the
 * options named on the command line, or prints their states when none is given. The client is
 * taken at construction or, if not yet present, from the provider's ClientAvailable event.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using System.Linq;
    using System.Text;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet;
    using SolteRen;
    using SolteRen.Browsing;
    using PRIRORA.DanteDotNet.Browsing;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The command that configures tracing of received ConMon messages.
    /// </summary>
    sealed class TraceCommand : Command
    {
        /// <summary>
        /// The client whose messages are traced.
        /// </summary>
        private Client client;

        /// <summary>
        /// The tracing options.
        /// </summary>
        private readonly TracingOption[] tracingOptions = new[]
        {
            new TracingOption("control", 'c')
            {
                // The handlers are static methods, so each -= removes exactly the delegate that
                // the matching += added; the actions take the client as a parameter rather than
                // capturing it.
                Subscribe =
                    target =>
                        target.ReceivedControlMessage +=
                            TraceControlMessage,
                Unsubscribe =
                    target =>
                        target.ReceivedControlMessage -=
                            TraceControlMessage
            },
            new TracingOption("monitoring", 'm')
            {
                Subscribe =
                    target =>
                        target.ReceivedMonitoringMessage +=
                            TraceMonitoringMessage,
                Unsubscribe =
                    target =>
                        target.ReceivedMonitoringMessage -=
                            TraceMonitoringMessage
            },
            new TracingOption("metering", 'e')
            {
                Subscribe =
                    target =>
                        target.ReceivedMeteringMessage +=
                            TraceMeteringMessage,
                Unsubscribe =
                    target =>
                        target.ReceivedMeteringMessage -=
                            TraceMeteringMessage
            }
        };

        /// <summary>
        /// Initializes a new instance of the TraceCommand class. 
        /// </summary>
        internal TraceCommand()
        {
            // If the provider has no client yet, the field stays null and is filled later by
            // OnClientAvailable; until then HandleCommand refuses to run.
            this.client = DiagnosticClientProvider.Instance.Client;

            if (this.client == null)
            {
                DiagnosticClientProvider.Instance.ClientAvailable += this.OnClientAvailable;
            }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                // One switch argument is generated per option, with switch characters c, m and e
                // for control, monitoring and metering.
                return new Cmd(
                    "TRACE",
                    "Configure tracing of RX ConMon messages to " + Trace.Name +
                    "; omit all args to see tracing configuration.",
                    this.HandleCommand,
                    this.tracingOptions.Select(option => option.CreateArgument()).ToArray());
            }
        }

        /// <summary>
        /// All three handlers resolve the sending device from the message head and log the whole
        /// event args at Verbose level; for metering the head is read from MeteringMessage instead
        /// of Message.
        /// </summary>
        static void TraceControlMessage(
            object sender,
            ControlMessageEventArgs e)
        {
            var deviceName = GetSourceDeviceName(e.Message.Head);
            Trace.TraceEvent(
                System.Diagnostics.TraceEventType.Verbose,
                0,
                "{0} sent {1}",
                deviceName,
                e);
        }

        static void TraceMonitoringMessage(
            object sender,
            MonitoringMessageEventArgs e)
        {
            var deviceName = GetSourceDeviceName(e.Message.Head);
            Trace.TraceEvent(
                System.Diagnostics.TraceEventType.Verbose,
                0,
                "{0} sent {1}",
                deviceName,
                e);
        }

        static void TraceMeteringMessage(
            object sender,
            MeteringMessageEventArgs e)
        {
            var deviceName = GetSourceDeviceName(e.MeteringMessage.Head);
            Trace.TraceEvent(
                System.Diagnostics.TraceEventType.Verbose,
                0,
                "{0} sent {1}",
                deviceName,
                e);
        }

        public static string GetSourceDeviceName(SolteRen.ConMon.MessageHead head)
        {
            PriroraAssert.Assert(head != null);

            var sourceDeviceId = head.SourceDeviceId;
            // Linear search over every valid device, where devices with a null id are skipped
            // rather than compared and the first match wins; when nothing matches, "unknown
            // device" is logged in place of a name.
            var device =
                Device.GetAllValidDevices().FirstOrDefault(
                    candidate =>
                    {
                        var deviceId = candidate.SafelyGetDeviceId();
                        return deviceId != null && deviceId.Equals(sourceDeviceId);
                    });
            return device != null ? device.Name : "unknown device";
        }

        private void OnClientAvailable(object sender, EventArgs e)
        {
            // This relies on the sender being the DiagnosticClientProvider that raised the event.
            var provider = (DiagnosticClientProvider)sender;
            // The handler removes itself first, so the client is picked up only once even if the
            // provider raises the event again.
            provider.ClientAvailable -= this.OnClientAvailable;
            this.client = provider.Client;
        }

        void HandleCommand(UserArgumentValues args)
        {
            if (this.client == null)
            {
                Console.WriteLine("Error: no client to target for tracing.");
                return;
            }

            // Only options whose argument was given are selected, and giving none is the request
            // to show the configuration rather than to toggle anything.
            var selected = this.tracingOptions.Where(
     option => args.ArgumentIsPresent(option.Name)).ToArray();
            if (selected.Length == 0)
            {
                this.PrintTracingConfiguration();
                return;
            }

            // Each selected option flips independently: passing the control and monitoring
            // switches while control tracing is on turns control off and monitoring on.
            foreach (var option in selected)
            {
                option.Toggle(this.client);
            }
        }

        void PrintTracingConfiguration()
        {
            foreach (var option in this.tracingOptions)
            {
                Console.WriteLine(option);
            }
        }

        /// <summary>
        /// Holds one message kind's on/off state and the actions that attach and detach its
        /// handler; the state starts false, so the first toggle subscribes.
        /// </summary>
        private class TracingOption
        {
            private readonly string name;

            private readonly char switchChar;

            private bool tracing;

            private Action<Client> subscribe;

            private Action<Client> unsubscribe;

            public TracingOption(string name, char switchChar)
            {
                this.name = name;
                this.switchChar = switchChar;
            }

            private bool TracingState
            {
                get { return this.tracing; }
                set { this.tracing = value; }
            }

            public void Toggle(Client target)
            {
                // Flipping the state before acting keeps the flag and the subscription in step, so
                // off to on subscribes and on to off unsubscribes. Subscribe and Unsubscribe must
                // both be set before the first toggle, or invoking the null delegate throws.
                this.TracingState = !this.TracingState;
                if (this.TracingState)
                {
                    this.Subscribe(target);
                }
                else
                {
                    this.Unsubscribe(target);
                }
            }

            private string Description
            {
                get
                {
                    return string.Format("Toggle tracing of {0} messages.", this.Name);
                }
            }

            public string Name
            {
                get
                {
                    return this.name;
                }
            }

            /// <summary>
            /// The argument's long name is the option name, which is also the key that
            /// HandleCommand looks up with ArgumentIsPresent.
            /// </summary>
            public Argument CreateArgument()
            {
                return new SwitchArgument(this.switchChar, this.Name, this.Description);
            }

            public Action<Client> Subscribe
            {
                get { return this.subscribe; }
                set { this.subscribe = value; }
            }

            public Action<Client> Unsubscribe
            {
                get { return this.unsubscribe; }
                set { this.unsubscribe = value; }
            }

            /// <summary>
            /// Produces lines such as "Tracing control: False", one per option in the configuration
            /// printout.
            /// </summary>
            public override string ToString()
            {
                return
                    new StringBuilder().Append("Tracing ")
                        .Append(this.Name)
                        .Append(": ")
                        .Append(this.TracingState)
                        .ToString();
            }
        }
    }
}
