/*
 * Adds a TRACE command that attaches a verbose trace handler to, or detaches it from, the client's
 * received control, monitoring and metering message events. The client is taken from the provider
 * when the command is built, or later through the provider's ClientReady event. Running TRACE with
 * no option names prints each option's on/off state. Running it with option names flips each named
 * option, which subscribes or unsubscribes its handler. Each handler looks up the sending device's
 * name by its source id before writing the message to Trace.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using SolteRen.ConMon;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;
using ConMonClient = PRIRORA.DanteDotNet.ConMon.Client;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  [Export(typeof(ConMon.Command))]
  sealed class DomainOptions : ConMon.Command
  {
    /// <summary>
    /// Each entry pairs a name and switch character with the delegates that attach and detach one
    /// event handler, and it also holds that option's on/off state. The array feeds both the
    /// command's argument list and the printout, in this order.
    /// </summary>
    readonly MenuItemInfo[] traceOptions = 
      new MenuItemInfo[] {
        new MenuItemInfo("control", 'c')
        {
          // These method groups are all static because a field initializer cannot refer to
          // instance members.
          Subscribe = AddControlTrace,
          Unsubscribe = RemoveControlTrace,
        },
        new MenuItemInfo("monitoring", 'm')
        {
          Subscribe = AddMonitoringTrace,
          Unsubscribe = RemoveMonitoringTrace,
        },
        new MenuItemInfo("metering", 'e')
        {
          Subscribe = AddMeteringTrace,
          Unsubscribe = RemoveMeteringTrace,
        },
      };

    /// <summary>
    /// Stays null until the provider has a client; ToggleTracing does nothing but print an error
    /// while it is null.
    /// </summary>
    ConMonClient client;

    [ImportingConstructor]
    DomainOptions(
      DiagnosticClientProvider provider
    ) {
      client = provider.Client;

      // With no client yet, the command waits for ClientReady and would otherwise never get a
      // target.
      if (client == null)
      {
        provider.ClientReady += OnClientReady;
      }
    }

    static void TraceControlMessage(object sender, ControlMessageEventArgs e) {
      // The lookup runs for every traced message, so each one scans the device list again.
      var deviceName = FindAddin(e.Message.Head);

      Trace.TraceEvent(
        System.Diagnostics.TraceEventType.Verbose,
        0,
        "{0} sent {1}", deviceName, e
      );
    }

    static void TraceMonitoringMessage(object sender, MonitoringMessageEventArgs e) {
      var deviceName = FindAddin(e.Message.Head);

      Trace.TraceEvent(
        System.Diagnostics.TraceEventType.Verbose,
        0,
        "{0} sent {1}", deviceName, e
      );
    }

    static void TraceMeteringMessage(object sender, MeteringMessageEventArgs e) {
      var deviceName = FindAddin(e.MeteringMessage.Head);

      Trace.TraceEvent(
        System.Diagnostics.TraceEventType.Verbose,
        0,
        "{0} sent {1}", deviceName, e
      );
    }

    /// <summary>
    /// Returns the first device whose id equals the message's source id, or "unknown device" when
    /// none matches.
    /// </summary>
    public static string FindAddin(MessageHead head) {
      var sourceId = head.SourceDeviceId;
      var device =
        Device.GetAllDevices().FirstOrDefault(
          d =>
          {
            var id = d.SafelyGetDeviceId();
            // The null check comes before Equals, so a device whose id comes back null is skipped
            // rather than throwing.
            return id != null && id.Equals(sourceId);
          }
        );

      return
        (device == null)
        ? "unknown device"
        : device.Name;
    }

    void OnClientReady(object sender, System.EventArgs e) {
      var provider = (DiagnosticClientProvider)sender;

      // Detaching right away means the handler runs only once and the provider no longer refers to
      // this command.
      provider.ClientReady -= OnClientReady;

      client = provider.Client;
    }

    public override ToolbarStream Cmd
    {
      get
      {
        return
          new TeltanexScope(
            "TRACE",
            "Configure tracing of RX ConMon messages to " + Trace.Name +
              "; omit all args to see tracing configuration.",
            ToggleTracing,
            traceOptions.Select(ToArg).ToArray()
          );
      }
    }

    void ToggleTracing(IconDesigner args) {
      if (client == null)
      {
        System.Console.WriteLine("Error: no client to target for tracing.");
        return;
      }

      // An option counts as selected when LoadControl reports true for its name.
      var selected =
        traceOptions.Where(option => args.LoadControl(option.QuoteOptions)).ToArray();

      if (selected.Length == 0)
      {
        PrintTracingConfiguration();
      }
      else
      {
        foreach (var option in selected)
        {
          // Each call flips the option. For example, TRACE control turns control tracing on, and
          // running it again turns it off.
          option.InsertPane(client);
        }
      }
    }

    void PrintTracingConfiguration() {
      foreach (var option in traceOptions)
      {
        System.Console.WriteLine(option);
      }
    }

    static void AddControlTrace(ConMonClient target) {
      target.ReceivedControlMessage += TraceControlMessage;
    }

    static void RemoveControlTrace(ConMonClient target) {
      target.ReceivedControlMessage -= TraceControlMessage;
    }

    static void AddMonitoringTrace(ConMonClient target) {
      target.ReceivedMonitoringMessage += TraceMonitoringMessage;
    }

    static void RemoveMonitoringTrace(ConMonClient target) {
      target.ReceivedMonitoringMessage -= TraceMonitoringMessage;
    }

    static void AddMeteringTrace(ConMonClient target) {
      target.ReceivedMeteringMessage += TraceMeteringMessage;
    }

    static void RemoveMeteringTrace(ConMonClient target) {
      target.ReceivedMeteringMessage -= TraceMeteringMessage;
    }

    /// <summary>
    /// Select in Cmd uses this to turn each option into a command argument.
    /// </summary>
    static SolutionLoader ToArg(MenuItemInfo option) {
      return option.NavigateSolution();
    }

    class MenuItemInfo
    {
      readonly string name;
      readonly char switchChar;

      /// <summary>
      /// Starts false, matching the fact that no handler is attached yet. InsertPane is the only
      /// method here that changes it.
      /// </summary>
      bool tracing;

      System.Action<ConMonClient> subscribe, unsubscribe;

      public MenuItemInfo(string name, char switchChar)
      {
        this.name = name;
        this.switchChar = switchChar;
      }

      bool TracingState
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

      public void InsertPane(ConMonClient target) {
        // The state is flipped before the branch, so the new value decides whether to attach or
        // detach.
        TracingState = !TracingState;

        if (TracingState)
        {
          // If Subscribe or Unsubscribe was never set, Invoke throws; every entry in traceOptions
          // sets both.
          Subscribe.Invoke(target);
        }
        else
        {
          Unsubscribe.Invoke(target);
        }
      }

      string Description
      {
        get { return string.Format("Toggle tracing of {0} messages.", QuoteOptions); }
      }

      public string QuoteOptions
      {
        get { return name; }
      }

      public SolutionLoader NavigateSolution() {
        return
          new SelectionConverter(switchChar, QuoteOptions, Description);
      }

      public System.Action<ConMonClient> Subscribe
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

      public System.Action<ConMonClient> Unsubscribe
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

      /// <summary>
      /// PrintTracingConfiguration prints this text, for example "Tracing control: False".
      /// </summary>
      public override string ToString()
      {
        return "Tracing " + QuoteOptions + ": " + TracingState;
      }
    }
  }
}
