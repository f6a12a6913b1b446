using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MeterDataManager {
  /// <summary>
  /// Receives meter data used in post processing SOE processing.
  /// </summary>
  internal class MeterDataDspListener {
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("MeterDataDspListener", SourceLevels.Information);
    private static readonly Dictionary<ForwardedMeterSource, IPEndPoint> ipEndPoints = new Dictionary<ForwardedMeterSource, IPEndPoint> {
      { ForwardedMeterSource.DspPrimary, new IPEndPoint(IPAddress.Any, 15850) },
      { ForwardedMeterSource.DspSecondary, new IPEndPoint(IPAddress.Any, 15851) },
      { ForwardedMeterSource.DawControl, new IPEndPoint(IPAddress.Any, 15863) }
    };

    private readonly AutoResetEvent configurationChangeEvent = new AutoResetEvent(false);
    private readonly ForwardedMeterSource dataSource;
    private readonly MeterDataForwarder meterDataForwarder;
    private UdpClient dspEventClient;
    private bool settingsChanged = false;
    private const int numBytes = 64 * 1024; // 64 KB
    private IPAddress meterIpAddress;
    private string meterIpAddressString;

    /// <summary>
    /// Initializes a new instance of the <see cref="MeterDataDspListener"/> class.
    /// </summary>
    /// <param name="source">The type of data source.</param>
    /// <param name="meterDataForwarder">Data buffer</param>
    public MeterDataDspListener(ForwardedMeterSource source, MeterDataForwarder meterDataForwarder) {
      this.dataSource = source;
      this.meterDataForwarder = meterDataForwarder;
      Thread thread = new Thread(this.ReceiveLoop) {
        IsBackground = true,
        Name = "Meter Data " + source + " DSP Listener Receive Thread"
      };

      thread.Start();
      ThreadManager.Add(thread);
    }

    public string MeterIpAddress {
      get { return this.meterIpAddressString; }
    }

    /// <summary>
    /// Accepts a new meter sender IP, and prepares to listen for it
    /// </summary>
    /// <param name="newMeterIp"></param>
    public void SetMeterIpAddress(string newMeterIp) {
      // Re-sending the same address is ignored, so an open client is not torn down and rebuilt
      // needlessly.
      if(!string.Equals(newMeterIp, this.meterIpAddressString)) {
        trace.TraceEvent(TraceEventType.Information, 0, "{0} Meter data source set to \"{1}\".", this.dataSource, newMeterIp);
        this.meterIpAddressString = newMeterIp;
        if(string.IsNullOrEmpty(this.meterIpAddressString)) {
          this.meterIpAddress = null;
        } else {
          try {
            this.meterIpAddress = IPAddress.Parse(this.meterIpAddressString);
          } catch(FormatException) {
            trace.TraceEvent(TraceEventType.Error, 0, "Invalid sender IP address string \"{0}\".", this.meterIpAddressString);
            // An unparseable address is treated like an empty one: receiving stops until a valid
            // address arrives.
            this.meterIpAddress = null;
          }
        }

        // Flag is set before the event so the woken loop always sees the change and rebuilds the
        // client.
        this.settingsChanged = true;
        this.configurationChangeEvent.Set();
      }
    }

    /// <summary>
    /// Routine to create a new UDP Client to listen for incoming meter data.
    /// </summary>
    /// <param name="attempt">The attempt number, used for throttled tracing</param>
    private void CreateDspClient(int attempt) {
      if(this.meterIpAddress != null) {
        // Attempts the throttler does not mark are traced; the rest are silent so repeated bind
        // failures every 4 seconds do not flood the log.
        bool firstAttempt = !ExpBackoffThrottler.ShouldThrottle(attempt);
        // Only trace the first attempt to suppress delay based flooding.
        if(firstAttempt) {
          trace.TraceEvent(TraceEventType.Information, 0, "Attempt {0} to enable {1} receive of meter data from {2}.", attempt, this.dataSource, this.meterIpAddress);
        }

        UdpClient client = null;
        try {
          IPEndPoint localPointEndPoint;
          // Each source has its own fixed local port; a source missing from the table never gets a
          // client and is retried every 4 seconds.
          if(ipEndPoints.TryGetValue(this.dataSource, out localPointEndPoint)) {
            client = new UdpClient(localPointEndPoint);
            // Connecting with port 0 filters by sender address, so only datagrams from the
            // configured meter IP reach Receive.
            client.Connect(this.meterIpAddress, 0);
            client.Client.ReceiveTimeout = 1000; // Allow loop to break at shutdown
            client.Client.ReceiveBufferSize = numBytes;

            // data received from meter might be larger than buffer, producing exception
            this.dspEventClient = client;
            trace.TraceEvent(TraceEventType.Information, 0, "{0} ({1}) configured to receive meter data from {2} (on attempt {3}).", this.dataSource, localPointEndPoint, this.meterIpAddress, attempt);
          } else {
            trace.TraceEvent(TraceEventType.Error, 0, "Failed to find IPEndPoint for {0}.", this.dataSource);
          }
        } catch(SocketException e) {
          if(client != null) {
            client.Close();
          }
          // Only trace the first attempt to suppress delay based flooding.
          if(firstAttempt) {
            trace.TraceEvent(TraceEventType.Error, 0, "Failed to create and connect UDP client: {0}", e.Message);
          }
        }
      }
    }

    /// <summary>
    /// Closes the UDP client
    /// </summary>
    private void DeContructDspClient() {
      try {
        if(this.dspEventClient != null) {
          trace.TraceEvent(TraceEventType.Information, 0, "Stopping receive of {0} meter data.", this.dataSource);
          this.dspEventClient.Close();
        }
      } catch(Exception e) {
        trace.TraceEvent(TraceEventType.Error, 0, "Failed to Close UdpClient {0}.", e);
      }

      // Cleared even if Close threw, so the loop always goes back to creating a new client.
      this.dspEventClient = null;
    }

    /// <summary>
    /// The thread loop routine that listens for incoming meter data.
    /// </summary>
    private void ReceiveLoop() {
      ThreadManager.Add();
      int retry = 0;
      while(!LifetimeManagement.ApplicationHasBegunShuttingDown) {
        try {
          // Set by SetMeterIpAddress on another thread; the old client is closed here so the next
          // pass binds again with the new address, and retry restarts at 1 for the throttled
          // tracing.
          if(this.settingsChanged) {
            this.settingsChanged = false;
            this.DeContructDspClient();
            retry = 0;
          }

          if(this.dspEventClient != null) { //did we get a user/sub to configure a meter ip?
            IPEndPoint ipEndPoint = null;
            // Receive blocks for at most the 1000 ms ReceiveTimeout, so the shutdown flag and
            // settingsChanged are rechecked at least once a second.
            byte[] bytes = this.dspEventClient.Receive(ref ipEndPoint); //blocking
            this.meterDataForwarder.ProcessIncomingMeterData(this.dataSource, bytes);
          } else {
            // Does nothing while meterIpAddress is null, so with no meter configured the loop just
            // sleeps on the event below.
            this.CreateDspClient(++retry);

            if(this.dspEventClient == null) { //wait for meterip broadast and event
              // Wakes at once when the address changes, otherwise retries the bind every 4
              // seconds.
              this.configurationChangeEvent.WaitOne(4000);
            } else {
              trace.TraceEvent(TraceEventType.Information, 0, "Listening for {0} meter data from {1}.", this.dataSource, this.meterIpAddressString);
            }
          }
        } catch(Exception e) {
          SocketException socketError = e as SocketException;
          // A receive timeout is the normal idle case and only restarts the loop; any other error
          // closes the client on the next pass and retries the connect with the counter reset to
          // zero.
          if(socketError == null || socketError.ErrorCode != (int)SocketError.TimedOut) {
            trace.TraceEvent(TraceEventType.Error, 0, "Exception when receiving/transmitting: {0}", e);
            this.settingsChanged = true; // make sure that we try to attempt the connection again in the next go-round
          }
        }
      }
    }
  }
}
