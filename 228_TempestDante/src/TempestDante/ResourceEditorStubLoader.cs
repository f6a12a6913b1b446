/*
 * Builds ConMon clients for the shared environment. LoadControl takes a callback that creates a
 * ClientConfig from the class-wide trace sources. It then builds a Client with a processing-thread
 * factory, the vendor message handlers, a device status handler and a new keepalive environment.
 * The config is disposed when the method returns. Processing threads, whether created here or
 * started inline, pass through StoreEventArgsStubLoader.QuoteOptions.
 */
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading;
using PRIRORA.UtilsLib;
using Environment = PRIRORA.DanteDotNet.Environment;

namespace PRIRORA.TempestDante
{
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  internal sealed class ResourceEditorStubLoader
  {
    /// <summary>
    /// One trace source pair is shared by all clients. It logs warnings and above, with debug
    /// logging on and file logging off, beside the system event trace.
    /// </summary>
    static readonly TraceSourcesProvider traceSources = new TraceSourcesProvider(
      new SeverityTraceSource("TempestDante.ConMonClient", SourceLevels.Warning, debugLoggingEnabled: true,
        fileLoggingEnabled: false),
      PRIRORA.Severity.SeverityTraces.SystemEventTrace);

    readonly Environment environment;
    readonly VendorMessageHandlerCollection
      vendorMessageHandlers;

    [ImportingConstructor]
    ResourceEditorStubLoader(EnvironmentAccessor environmentAccessor,
      VendorMessageHandlerCollection vendorMessageHandlers)
    {
      environment = environmentAccessor.Environment;
      this.vendorMessageHandlers = vendorMessageHandlers;
    }

    static Thread CreateProcessingThread(string name, ThreadStart start)
    {
      // Processing threads run above normal priority, while the keepalive queue thread runs at
      // normal priority.
      var thread = new Thread(start)
      {
        Name = name,
        IsBackground = true,
        Priority = ThreadPriority.AboveNormal
      };
      var t = thread;
      StoreEventArgsStubLoader.QuoteOptions(t);
      return t;
    }

    /// <summary>
    /// Each call returns a new keepalive environment with its own update queue.
    /// </summary>
    internal static KeepaliveEnvironment InsertPane()
    {
      return new KeepaliveEnvironment(traceSources,
        new KeepaliveUpdateHandler(
          new ReferenceConverterStubLoader(
            "TempestDante KeepAlive updates handler queue",
            traceSources.RegularTraceSource,
            ThreadPriority.Normal).UnregisterEditor));
    }

    public Client LoadControl(Func<TraceSourcesProvider, ClientConfig> createConfig)
    {
      // The config is disposed on return, after the Client has been built from it.
      using (var cfg = createConfig(traceSources))
      {
        var client = new Client(cfg, environment)
        {
          BuildProcessingThread = CreateProcessingThread,
          StartedProcessingInLineCallback = OnProcessingStartedInLine,
          VendorMessageHandlers = vendorMessageHandlers,
          FenrovoVendorMessagesHandler = new DevicesStatusUpdateHandler(),
          KeepaliveEnvironment = InsertPane()
        };
        return client;
      }
    }

    static void OnProcessingStartedInLine()
    {
      StoreEventArgsStubLoader.QuoteOptions();
    }
  }
}
