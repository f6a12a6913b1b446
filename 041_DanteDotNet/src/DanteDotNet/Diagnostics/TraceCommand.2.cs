/*
 * Lets the console toggle tracing of control, monitoring and metering messages received by the
 * ConMon client, with one switch per message kind. Each MessageTracer pairs a switch with actions
 * that attach or detach a static handler on the client's matching event, and it remembers whether
 * tracing is on. Execute toggles every tracer whose switch is present, or prints all states when
 * none is. The handlers log each message against a device name resolved from the message head.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using SolteRen;
using SolteRen.Browsing;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.UtilsLib;
namespace PRIRORA.DanteDotNet.Diagnostics {
  internal sealed class TraceCommand : Command {
    /// <summary>
    /// Holds one tracer per message kind for each TraceCommand instance. Their names and switch
    /// characters also define the command's arguments, so adding a kind here adds a switch.
    /// </summary>
    private readonly MessageTracer[] tracers =
      new[] {
        new MessageTracer("control", 'c') {
          // Adding and removing the same static method works because delegates to one static
          // method compare equal, so Unsubscribe detaches exactly what Subscribe attached.
          Subscribe =
            () => DanteAPI.ConMonClient.ReceivedControlMessage += OnControlMessage,
          Unsubscribe =
            () => DanteAPI.ConMonClient.ReceivedControlMessage -= OnControlMessage
        },
        new MessageTracer("monitoring", 'm') {
          Subscribe =
            () => DanteAPI.ConMonClient.ReceivedMonitoringMessage +=
              OnMonitoringMessage,
          Unsubscribe =
            () => DanteAPI.ConMonClient.ReceivedMonitoringMessage -=
              OnMonitoringMessage
        },
        new MessageTracer("metering", 'e') {
          Subscribe =
            () => DanteAPI.ConMonClient.ReceivedMeteringMessage +=
              OnMeteringMessage,
          Unsubscribe =
            () => DanteAPI.ConMonClient.ReceivedMeteringMessage -= OnMeteringMessage
        }
      };
    public TraceCommand() {}
    private static void OnControlMessage(object sender, ControlMessageEventArgs e) {
      string deviceName = GetDeviceName(e.Message.Head);
      Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} sent {1}", deviceName, e);
    }
    private static void OnMonitoringMessage(object sender, MonitoringMessageEventArgs e) {
      string deviceName = GetDeviceName(e.Message.Head);
      Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} sent {1}", deviceName, e);
    }
    private static void OnMeteringMessage(object sender, MeteringMessageEventArgs e) {
      string deviceName = GetDeviceName(e.MeteringMessage.Head);
      Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} sent {1}", deviceName, e);
    }
    /// <summary>
    /// Searches all valid devices one by one for an id equal to the head's source id. Devices with
    /// no id are skipped, and if nothing matches, the text unknown device is returned.
    /// </summary>
    public static string GetDeviceName(MessageHead head) {
      DeviceId sourceId = null;
      PriroraAssert.Assert(head != null);
      sourceId = head.SourceDeviceId;
      var device = Device.GetAllValidDevices().FirstOrDefault(candidate => {
        var id = candidate.SafelyGetDeviceId();
        return id != null && id.Equals(sourceId);
      });
      return device == null ? "unknown device" : device.Name;
    }
    public override CmdBase Cmd =>
      new Cmd(
        "TRACE", "Configure tracing of RX ConMon messages to " + Trace.Name +
                 "; omit all args to see tracing configuration.", Execute,
        tracers.Select(tracer => tracer.BuildArgument()).ToArray());
    private void Execute(UserArgumentValues args) {
      // Without a client there is no event for the tracers to attach to, so nothing is toggled or
      // printed.
      if (!DanteAPI.ConMonClientExists) {
        Console.WriteLine("Error: no client to target for tracing.");
        return;
      }
      var requestedTracers = tracers.Where(tracer => args.ArgumentIsPresent(tracer.Name)).ToArray();
      // When several switches are given in one call, each one flips its own tracer independently.
      if (requestedTracers.Length == 0)
        PrintTracingState();
      else
        foreach (var tracer in requestedTracers)
          tracer.Toggle();
    }
    private void PrintTracingState() {
      foreach (var tracer in tracers)
        Console.WriteLine(tracer);
    }
    private class MessageTracer {
      private readonly string name;
      private readonly char switchChar;
      private bool tracing;
      private Action subscribe;
      private Action unsubscribe;
      public MessageTracer(string name, char switchChar) {
        this.name = name;
        this.switchChar = switchChar;
      }
      private bool TracingState {
        get => tracing;
        set => tracing = value;
      }
      /// <summary>
      /// Flips the flag first, then attaches on off-to-on or detaches on on-to-off. As long as
      /// toggling goes only through here, a handler is not attached twice.
      /// </summary>
      public void Toggle() {
        TracingState = !TracingState;
        if (TracingState)
          Subscribe();
        else
          Unsubscribe();
      }
      private string Description => string.Format("Toggle tracing of {0} messages.", Name);
      public string Name => name;
      public Argument BuildArgument() =>
        new SwitchArgument(switchChar, Name, Description);
      public Action Subscribe { get => subscribe; set => subscribe = value; }
      public Action Unsubscribe { get => unsubscribe; set => unsubscribe = value; }
      /// <summary>
      /// Produces text such as Tracing control: False, since appending a bool writes True or False.
      /// </summary>
      public override string ToString() => new StringBuilder().Append("Tracing ").Append(Name).Append(": ")
        .Append(TracingState).ToString();
    }
  }
}
