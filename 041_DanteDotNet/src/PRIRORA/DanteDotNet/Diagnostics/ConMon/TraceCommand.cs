/*
 * Provides the TRACE command, which toggles verbose tracing of received control, monitoring and
 * metering messages on the diagnostic client. Each TracingSwitch pairs a long name and a
 * one-letter flag with subscribe and unsubscribe actions on one client event and remembers whether
 * it is on, and the command offers one switch argument per entry. The handlers write the sending
 * device's name, found by matching the message head's source device id against the valid devices.
 * If the provider has no client when the command is created, the command picks one up later from
 * the provider's ClientAvailable event.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel.Composition;
using System.Text;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.UtilsLib;
using SolteRen;
using SolteRen.ConMon;
using SolteRen.Browsing;
using static PRIRORA.DanteDotNet.Browsing.DeviceExtensions;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon {
  /// <summary>A command to configure ConMon tracing.</summary>
  [Export(typeof(Command))]
  sealed class TraceCommand : Command {
    /// <summary>
    /// Null until the provider supplies a client; while it is null, ConfigureTracing only reports
    /// an error.
    /// </summary>
    private
      // ReSharper disable once RedundantNameQualifier
      DanteDotNet.ConMon.Client theClient;

    /// <summary>
    /// Per-instance switch list, in the order it is printed and offered as arguments: control (c),
    /// monitoring (m) and metering (e). Each pair of lambdas adds or removes the same static
    /// handler, so unsubscribing removes exactly the delegate that subscribing added.
    /// </summary>
    private readonly TracingSwitch[] tracingSwitches =
      new TracingSwitch[] {
        new TracingSwitch(
          "control",
          'c') {
          Subscribe = client => client.ReceivedControlMessage += OnControlMessage,
          Unsubscribe = client => client.ReceivedControlMessage -= OnControlMessage
        },
        new TracingSwitch(
          "monitoring",
          'm') {
          Subscribe = client => client.ReceivedMonitoringMessage += OnMonitoringMessage,
          Unsubscribe = client => client.ReceivedMonitoringMessage -= OnMonitoringMessage
        },
        new TracingSwitch(
          "metering",
          'e') {
          Subscribe = client => client.ReceivedMeteringMessage += OnMeteringMessage, // add meter tracking
          Unsubscribe = client => client.ReceivedMeteringMessage -= OnMeteringMessage // rm meter tracking 
        }
      };

    [ImportingConstructor]
    private TraceCommand(
      Diagnostics.ConMon.DiagnosticClientProvider diaClientProvider) {
      theClient = diaClientProvider.Client;

      if (theClient == null) {
        // Subscribed only when no client exists yet; a client that is already available is used
        // directly.
        diaClientProvider.ClientAvailable += OnClientAvailable;
      }
    }

    private static void OnControlMessage(
      Object sender,
      ControlMessageEventArgs args) {
      string source = GetDeviceName(args.Message.Head);
      Trace.TraceEvent(
        TraceEventType.Verbose,
        0,
        "{0} sent {1}",
        source,
        args);
    }

    private static void OnMonitoringMessage(
      Object sender,
      MonitoringMessageEventArgs args) {
      string source = GetDeviceName(args.Message.Head);
      Trace.TraceEvent(
        TraceEventType.Verbose,
        0,
        "{0} sent {1}",
        source,
        args);
    }

    private static void OnMeteringMessage(
      Object sender,
      MeteringMessageEventArgs args) {
      // Metering events carry their head on MeteringMessage rather than on Message; otherwise this
      // handler matches the other two.
      string source = GetDeviceName(args.MeteringMessage.Head);
      Trace.TraceEvent(
        TraceEventType.Verbose,
        0,
        "{0} sent {1}",
        source,
        args);
    }
    /// <summary>
    /// Linear search over all valid devices; devices whose id cannot be read are skipped, and a
    /// source id with no matching device yields the text "unknown device" instead of null.
    /// </summary>
    public static string GetDeviceName(MessageHead head) {
      PriroraAssert.Assert(head != null);

      DeviceId devId = head.SourceDeviceId;

      NetworkNode device =
        Device.GetAllValidDevices().FirstOrDefault(
          dev => {
            DeviceId id = dev.SafelyGetDeviceId();
            return id != null && id.Equals(devId);
          });


      if (device == null) {
        return "unknown device";
      }

      return device.Name;
    }

    private void OnClientAvailable(Object sender, EventArgs args) {
      var cbm = (DiagnosticClientProvider)sender;
      // Detaches itself so that only the first availability notification sets the client; the
      // sender must be the DiagnosticClientProvider, as the cast requires.
      cbm.ClientAvailable -= OnClientAvailable;
      theClient = cbm.Client;
    }

    /// <inheritdoc/>
    public override CmdBase Cmd =>
        new Cmd(
          "TRACE",
          $"Configure tracing of RX {nameof(ConMon)} messages to " +
          $"{Trace.Name}; omit all args to see tracing configuration.",
          ConfigureTracing,
          (from switchArg in tracingSwitches select switchArg.ToArgument()).ToArray());

    private void ConfigureTracing(UserArgumentValues userArgs) {
      if (theClient == null) {
        Console.WriteLine(
          "Error: no client to target for tracing.");

        return; // ---------->   NOTE EARLY RETURN.
      }

      // see if any flags are set
      TracingSwitch[] flagsSet = tracingSwitches.Where(
          sw => userArgs.ArgumentIsPresent(sw.Name)).
        ToArray();

      // With none of the c, m or e switches given, the command only prints each switch's current
      // state.
      if (flagsSet.Length == 0) {
        PrintTracingConfiguration();

        return; // ---------->   NOTE EARLY RETURN.
      }

      // updates the selected switches' status.
      foreach (TracingSwitch arg in flagsSet) {
        // Each named switch flips on its own: giving the c flag while control tracing is on turns
        // it off, and giving c and m together toggles both, in switch order.
        arg.Toggle(theClient);
      }
    }

    private void PrintTracingConfiguration() {
      foreach (TracingSwitch sw in tracingSwitches) {
        Console.WriteLine(sw);
      }
    }

    /// <summary>
    /// A switch that toggles tracing of one kind of message.
    /// </summary>
    private class TracingSwitch {
      private readonly string name;
      private readonly char flag;
      /// <summary>
      /// Starts false, so the first Toggle subscribes; the state lives in the switch rather than in
      /// the client and records the last action taken.
      /// </summary>
      private bool tracingState;
      private Action<DanteDotNet.ConMon.Client> subscribe;
      private Action<DanteDotNet.ConMon.Client> unsubscribe;

      /// <summary>
      /// Creates a <see cref="TracingSwitch"/>.
      /// </summary>
      /// <param name="name">The switch name.</param>
      /// <param name="flag">The switch's short flag.</param>
      public TracingSwitch(string name, char flag) {
        this.name = name;
        this.flag = flag;
      }

      private bool TracingState {
        get {
          return tracingState;
        }
        set {
          tracingState = value;
        }
      }

      /// <summary>
      /// Switch's status inverter
      /// </summary>
      /// <param name="client">The client to (un)subscribe.</param>
      public void Toggle(DanteDotNet.ConMon.Client client) {
        // The state is flipped before the branch, so the new value picks subscribe when it is now
        // true and unsubscribe when it is now false.
        TracingState = !TracingState;
        if (TracingState) {
          Subscribe(client);
        }
        else {
          Unsubscribe(client);
        }
      }

      private string Description {
        get {
          return $"Toggle tracing of {Name} messages.";
        }
      }
      
      /// <summary>
      /// Gets the switch name.
      /// </summary>
      public string Name {
        get {
          return name;
        }
      }

      /// <summary>
      /// Creates the command argument for this switch.
      /// </summary>
      /// <returns>The switch argument.</returns>
      public Argument ToArgument() {
        return new SwitchArgument(
          flag,
          Name,
          Description);
      }

      /// <summary>
      /// Gets or sets the action that starts tracing.
      /// </summary>
      public Action<DanteDotNet.ConMon.Client> Subscribe {
        get {
          return subscribe;
        }
        set {
          subscribe = value;
        }
      }

      /// <summary>
      /// Gets or sets the action that stops tracing.
      /// </summary>
      public Action<DanteDotNet.ConMon.Client> Unsubscribe {
        get {
          return unsubscribe;
        }
        set {
          unsubscribe = value;
        }
      }

      /// <summary>
      /// Produces lines such as "Tracing control: False", using the boolean's default text.
      /// </summary>
      public override string ToString() {
        return new StringBuilder().
          Append("Tracing ").
          Append(Name).
          Append(": ").
          Append(TracingState).
          ToString();
      }
    }
  }
}
