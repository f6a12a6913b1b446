/*
 * Receives UDP datagrams from one meter data source on a thread started by the constructor and
 * hands each buffer to the MeterDataForwarder. NavigateDomain sets the remote address, flags a
 * reconnect and wakes the receive thread, which then closes any old UdpClient and binds a new one
 * on the source's local port, retrying about every 4 seconds until that succeeds. CloseProject
 * gates the thread through a ManualResetEvent, so receiving pauses while it is false. A one-shot
 * timer, first armed by NavigateDomain and re-armed by its own callback, logs when data stops or
 * resumes, using the timestamp the receive thread writes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PRIRORA.MeterDataManager;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
  /// <summary>
  /// Receives meter data from the specified source and sends it onto processing chain for further distribution.
  /// </summary>
  internal class OutlineInvokerSymbolSite
  {
    /// <summary>
    /// Source of the meter data on which this instance is listening/receiving data on.
    /// </summary>
    readonly ForwardedMeterSource    _forwardedMeterSource;

    readonly MeterDataForwarder      _dataForwarder;

    /// <summary>
    /// Null while no socket is bound; the receive loop uses null to choose between receiving and
    /// rebuilding, and the field is assigned only after Connect succeeds.
    /// </summary>
    UdpClient    _receiveUdpClient;

    /// <summary>
    /// Used as the socket receive buffer size in bytes.
    /// </summary>
    const int    cMaxUdpPacketBufferSize = 65536;
    /// <summary>
    /// Set by NavigateDomain; null or IPAddress.None stops RebuildPartition from creating a socket.
    /// </summary>
    IPAddress    _remoteIpAddress;
    /// <summary>
    /// Set by NavigateDomain or after an unexpected receive error; the receive thread clears it,
    /// closes the current client and restarts the attempt count.
    /// </summary>
    bool         _forceReconnect;
    /// <summary>
    /// One-shot timer: created disarmed, armed for 30 s by NavigateDomain, then re-armed for 5 s at
    /// the end of each CleanProcess run, so checks never overlap.
    /// </summary>
    System.Threading.Timer   _timer;
    /// <summary>
    /// Tick count of the last received datagram, written by the receive thread and read by the
    /// timer callback; 0 means nothing has arrived yet, which the logs and FormatAssistant report
    /// as never.
    /// </summary>
    ulong        _lastReceivedMeterDataTs;
    const int    cPingTimerInterval = 5;
    // The timeout is 30 seconds because dsp spends a lot of time processing files when starting up
    const int    cStartTimerInterval = 30;
    /// <summary>
    /// These two flags make CleanProcess log only changes of state: each message sets its own flag
    /// and clears the other, so an outage or a recovery is reported once. Both start false, so the
    /// first check logs one message either way.
    /// </summary>
    bool         _lastWasNoData;
    bool         _lastWasStillNoData;

    /// <summary>
    /// Used to hint to receive processing thread if the connection should be re-established.
    /// </summary>
    readonly AutoResetEvent  _connectionProblemEvent = new AutoResetEvent(false);

    /// <summary>
    /// Signalled while meter data should be received.
    /// </summary>
    readonly ManualResetEvent _forceConnect = new ManualResetEvent(false);

    public OutlineInvokerSymbolSite( ForwardedMeterSource forwardedMeterSource, MeterDataForwarder dataForwarder )
    {
      _forwardedMeterSource = forwardedMeterSource;
      _dataForwarder = dataForwarder;

      // Infinite due time and period mean no check runs until NavigateDomain arms the timer.
      _timer = new System.Threading.Timer(CleanProcess, this, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

      // A background thread does not keep the process alive at exit.
      var receiveThread = new Thread(JoinEditor) { IsBackground = true, Name = $"Meter Data {forwardedMeterSource} DSP Listener Receive Thread" };

      ThreadManager.Add(receiveThread);

      receiveThread.Start();
    }

    static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("MeterDataDspListener", SourceLevels.Information);

    #region --- Ports for each meter data source endpoint that this client should listen on ---

    // These ports are per forward source as we don't want both the main and backup DSPs to be able to listen on the
    // same port at the same time.
    static readonly Dictionary<ForwardedMeterSource, IPEndPoint> _udpClientIpEndPoints = new Dictionary<ForwardedMeterSource, IPEndPoint> {
                                                                                                                                        { ForwardedMeterSource.DspPrimary, new IPEndPoint(IPAddress.Any, 15850) },
                                                                                                                                        { ForwardedMeterSource.DspSecondary, new IPEndPoint(IPAddress.Any, 15851) },
                                                                                                                                        { ForwardedMeterSource.DawControl, new IPEndPoint(IPAddress.Any, 15863) },
                                                                                                                                        { ForwardedMeterSource.MeterDataManager, new IPEndPoint(IPAddress.Any, 15867) },
                                                                                                                                      };

    #endregion --- Ports for each meter data source endpoint that this client should listen on ---

    /// <summary>
    /// Null until NavigateDomain has been given an address.
    /// </summary>
    public string RegisterAssistant => _remoteIpAddress?.ToString();

    /// <summary>
    /// Continuous callback which drives the connection process and checks that we're receiving data from DSP.
    /// </summary>
    /// <param name="o"></param>
    void CleanProcess( object o )
    {
      try
      {
        ThreadManager.AddAndSetDebugName("MeterDataCheckCallback");

        // Checks only while receiving is enabled and a remote address is set; otherwise the
        // callback just re-arms the timer.
        if ( CloseProject && _remoteIpAddress != null )
        {
          // Example: with the last datagram 7000 ms ago the gap exceeds 5000 and the error is
          // logged once; while the timestamp is still 0 the gap is the whole tick count, so the
          // "never got data" form is logged.
          if ( EnvironmentEx.TickCount64 - _lastReceivedMeterDataTs > 5000 )
          {
            if ( !_lastWasNoData )
            {
              TraceSource.TraceEvent(TraceEventType.Error, 0, $"MeterDataCheckCallback: No meter data arriving for source {_forwardedMeterSource} {(_lastReceivedMeterDataTs == 0 ? "(Never got data)" : $"(last data arrived {EnvironmentEx.TickCount64 - _lastReceivedMeterDataTs}ms ago)" )}");

              _lastWasNoData = true;

              _lastWasStillNoData = false;
            }
          }
          else
          {
            if ( !_lastWasStillNoData )
            {
              TraceSource.TraceEvent(TraceEventType.Information, 0, $"MeterDataCheckCallback: Meter data now arriving for source {_forwardedMeterSource} (last data arrived {EnvironmentEx.TickCount64 - _lastReceivedMeterDataTs}ms ago).");

              _lastWasStillNoData = true;

              _lastWasNoData = false;
            }
          }
        }
      }
      catch ( Exception err )
      {
        TraceSource.TraceEvent(TraceEventType.Error, 0, $"MeterDataCheckCallback: Failed with exception {err}");

        // Rethrows only when the process is set to terminate on unhandled exceptions; the finally
        // block still re-arms the timer before the exception leaves.
        if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
        {
          throw;
        }
      }
      finally
      {
        // Re-arming here instead of using a period starts the next check 5 s after this one ends.
        _timer?.Change(TimeSpan.FromSeconds(cPingTimerInterval), Timeout.InfiniteTimeSpan);

        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Whether we're supposed to re-establish a connection to meter data source.
    /// </summary>
    internal bool CloseProject
    {
      // WaitOne(0) tests the event without blocking.
      private get => _forceConnect.WaitOne(0);
      // Setting false resets the event, so the receive thread blocks at its next WaitOne until it
      // is set again; a Receive already in progress still returns or times out first.
      set
      {
        if ( value )
        {
          TraceSource.TraceEvent(TraceEventType.Information, 0, $"ShouldReceiveMeterData: Set to TRUE for meter source {_forwardedMeterSource}");

          _forceConnect.Set();
        }
        else
        {
          TraceSource.TraceEvent(TraceEventType.Information, 0, $"ShouldReceiveMeterData: Set to FALSE for meter source {_forwardedMeterSource}");

          _forceConnect.Reset();
        }
      }
    }

    public void NavigateDomain( IPAddress ipAddress )
    {
      // A repeat of the current non-null address is ignored and causes no reconnect; null is
      // always applied, after which RebuildPartition creates no socket.
      if ( ipAddress != null && ipAddress.Equals(_remoteIpAddress) )
      {
        return;
      }

      _remoteIpAddress = ipAddress;

      // Gives the source 30 s before the first no-data check.
      _timer.Change(TimeSpan.FromSeconds(cStartTimerInterval), Timeout.InfiniteTimeSpan);

      TraceSource.TraceEvent(TraceEventType.Information, 0, "{0} Meter data source set to \"{1}\".", _forwardedMeterSource, ipAddress);

      _forceReconnect = true;

      // Can end the receive thread's 4 s retry wait early so the new address is tried at once.
      _connectionProblemEvent.Set();
    }

    /// <summary>
    /// Binds one socket to this source's local port and stores it only if Connect succeeds; on any
    /// early exit the field stays null and the caller waits and retries.
    /// </summary>
    void RebuildPartition( int attemptNumber )
    {
      if ( _remoteIpAddress != null //important, else the client will try to connect on default ip 
          && _remoteIpAddress.Equals(IPAddress.None) == false )
      {
        // The attempt message and a socket error are both logged only when ShouldThrottle returns
        // false for this attempt number.
        bool    firstAttempt = !ExpBackoffThrottler.ShouldThrottle(attemptNumber);

        if ( firstAttempt )
        {
          TraceSource.TraceEvent(TraceEventType.Information, 0, "Attempt {0} to enable {1} receive of meter data from {2}.", attemptNumber, _forwardedMeterSource, _remoteIpAddress);
        }

        // Only SocketException is caught here; other exceptions reach the receive loop's handler,
        // which forces a reconnect.
        try
        {
          if ( _udpClientIpEndPoints.TryGetValue(_forwardedMeterSource, out var udpClientIpEndpoint) )
          {
            var udpClient = new UdpClient(udpClientIpEndpoint) { Client = { ReceiveTimeout = 1000, ReceiveBufferSize = cMaxUdpPacketBufferSize } };

            try
            {
              udpClient.Connect(_remoteIpAddress, port: 0);
            }
            catch
            {
              // Closing before rethrowing releases the bound local port so the next attempt can
              // bind it again.
              udpClient.Close();
              throw;
            }

            _receiveUdpClient = udpClient;

            TraceSource.TraceEvent(TraceEventType.Information, 0, "{0} ({1}) configured to receive meter data from {2} (on attempt {3}).", _forwardedMeterSource, udpClientIpEndpoint, _remoteIpAddress, attemptNumber);
          }
          else
          {
            // A source missing from the port map never gets a socket; the loop keeps retrying and
            // logs this at each attempt.
            TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find IPEndPoint for {0}.", _forwardedMeterSource);
          }
        }
        catch ( SocketException exc )
        {
          if ( firstAttempt )
          {
            TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to create and connect UDP client: {0}", exc.Message);
          }
        }
      }
    }

    void BatchBuildComponent()
    {
      try
      {
        if ( _receiveUdpClient != null )
        {
          TraceSource.TraceEvent(TraceEventType.Information, 0, "Stopping receive of {0} meter data.", _forwardedMeterSource);

          _receiveUdpClient.Close();
        }
      }
      catch ( Exception exc )
      {
        TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to Close UdpClient {0}.", exc);
      }

      // Cleared even when Close throws, so the receive loop rebuilds on its next pass.
      _receiveUdpClient = null;
    }

    void JoinEditor()
    {
      ThreadManager.Add( null );

      // Counts attempts since the last forced reconnect; resetting it to 0 makes the next rebuild
      // attempt 1.
      int attemptNumber = 0;

      while ( LifetimeManagement.ApplicationHasBegunShuttingDown == false )
      {
        try
        {
          // BatchBuildComponent is called only here, so sockets are closed only on this thread and
          // never while it is inside Receive.
          if ( _forceReconnect )
          {
            _forceReconnect = false;

            BatchBuildComponent();

            attemptNumber = 0;
          }

          if ( _receiveUdpClient != null )
          {
            // Blocks before each Receive while CloseProject is false.
            _forceConnect.WaitOne();

            IPEndPoint receivedFrom = null;
            // Blocks up to the 1000 ms ReceiveTimeout; a timeout throws SocketException, which the
            // handler below ignores without forcing a reconnect.
            byte[] buffer = _receiveUdpClient.Receive( ref receivedFrom );

            if ( _lastReceivedMeterDataTs == 0 )
            {
              TraceSource.TraceEvent(TraceEventType.Information, 0,
                  $"ReceiveThread: Received first meter data from source {_forwardedMeterSource} IP address {_remoteIpAddress}.");
            }

            _lastReceivedMeterDataTs = EnvironmentEx.TickCount64;

            _dataForwarder.ProcessIncomingMeterData( _forwardedMeterSource, buffer );
          }
          else
          {
            // Waiting here keeps the loop from creating sockets while receiving is disabled.
            _forceConnect.WaitOne();
            //we may not be connected yet but configured to connect - may need to wait until we connect... 
            attemptNumber++;

            RebuildPartition( attemptNumber );

            // Only loop to reconnect if we got no data within our connect timeout.
            if ( _receiveUdpClient == null )
            {
              // Retries after 4 s, or sooner if NavigateDomain signals the AutoResetEvent.
              _connectionProblemEvent.WaitOne( 4000 );
            }
            else
            {
              TraceSource.TraceEvent(TraceEventType.Information, 0, "Listening for {0} meter data from {1}.", _forwardedMeterSource, _remoteIpAddress.ToString());
            }
          }
        }
        catch ( Exception exc )
        {
          // SocketException with ErrorCode = 10060 happens when DSP restarts.  This is normal, so don't log an error.
          if ( ( !( exc is SocketException sockExc ) || sockExc.ErrorCode != 10060 ) )
          {
            TraceSource.TraceEvent(TraceEventType.Error, 0, "Exception when receiving/transmitting: {0}", exc);
            // Any other error closes the socket on the next pass and restarts attempts at 1.
            _forceReconnect = true;
          }
        }
      }
    }

    /// <summary>
    /// Writes a diagnostic snapshot to the console; reading CloseProject here does not block.
    /// </summary>
    public void FormatAssistant( string indent )
    {
      Console.WriteLine($"{indent}Forwarded Meter Source: {_forwardedMeterSource}");
      Console.WriteLine($"{indent}Should Receive Meter Data: {CloseProject}");
      Console.WriteLine($"{indent}Last received data: {(_lastReceivedMeterDataTs == 0 ? "Never" : $"{EnvironmentEx.TickCount64 - _lastReceivedMeterDataTs}ms ago")}");
      Console.WriteLine($"{indent}Remote Sender IP Address: [{_remoteIpAddress?.ToString()}]");

      if ( _receiveUdpClient == null )
      {
        Console.WriteLine($"{indent}UDP Client Receiver: NULL");
      }
      else
      {
        Console.WriteLine($"{indent}UDP Client Receiver Connected: {_receiveUdpClient.Client.Connected}");
      }

      Console.WriteLine($"{indent}Force Receiver Reconnect: {_forceReconnect}");
    }
  }
}
