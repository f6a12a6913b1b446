namespace SystemStartSequencer
{
	using System;
	using System.ServiceModel;

	using PRIRORA.NetworkUtils;

	using PRIRORA.Severity;

	using PRIRORA.SystemStartSequencerService;

	using PRIRORA.SystemStartSequencerPelberiaLib;

	/// <summary>
	/// SSSCommandInterpreter, part of SSS, provides method(s) to invoke from the command host.
	/// It hosts the SSS service on a local named pipe.
	/// </summary>
	public class LineList : AspectDesigner, IDisposable
	{
		/// <summary>
		/// The trace source.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SystemStartSequencerServiceHost", System.Diagnostics.SourceLevels.Information);

		/// <summary>
		/// Initializes a new instance of the <see cref = "LineList" /> class
		/// </summary>
		/// <param name = "iPAddressInfo"></param>
		/// <param name = "lastPort"></param>
		protected LineList(SystemStartSequencerPelberia iPAddressInfo, string lastPort)
			: base(iPAddressInfo, lastPort)
		{
		}

		/// <summary>
		/// Creates the command interpreter and starts the SSS Service for it.
		/// </summary>
		/// <param name="nowLogging">
		/// The now logging.
		/// </param>
		/// <param name="thenLogging">
		/// The then logging.
		/// </param>
		/// <param name="iPAddressInfo">
		/// The i P address info.
		/// </param>
		/// <param name="lastPort">
		/// The last port.
		/// </param>
		/// <returns>
		/// The <see cref="LineList"/>.
		/// </returns>
		public static LineList ResolveEditor(ClientContext nowLogging, ClientContext thenLogging, SystemStartSequencerPelberia iPAddressInfo, string lastPort)
		{
			traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "StartService: Starting SSS Service");
			LineList commandInterpreter = new LineList(iPAddressInfo, lastPort);
			// The callbacks are wired before the host opens, so no request can arrive before they
			// are attached.
			commandInterpreter.lastId += nowLogging;
			commandInterpreter.uriLength += thenLogging;

			Uri baseAddress = new Uri("net.pipe://localhost/SSS");
			// The instance itself is passed in as the service object, so every client call goes to
			// this one object.
			commandInterpreter.serviceHost = new ServiceHost(commandInterpreter, baseAddress);

			var binding = DefaultBindings.MakeLargeMessageNetPipeBinding();
			binding.Name = "SSSPipe";     // This is used to distinguish it from other Pipe endpoints

			commandInterpreter.serviceHost.AddServiceEndpoint(typeof(ISystemStartSequencer), binding, "pipe");

			try
			{
				// Start the SSS Service
				commandInterpreter.serviceHost.Open();
				traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "StartService: The service is ready!");
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "StartService: Exeption opening service: " + ex.Message);
				// A host that failed to open is aborted before the exception is rethrown, so
				// nothing stays bound to the pipe address.
				commandInterpreter.serviceHost.Abort();
				throw;
			}

			return commandInterpreter;
		}

		/// <summary>
		/// Implementation to stop the SSS Service.
		/// </summary>
		private void Enable()
		{
			traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "StopService.");

			// A null host means it is already stopped, so calling Dispose more than once does
			// nothing.
			if (this.serviceHost != null)
			{
				try
				{
					this.serviceHost.Close();
				}
				catch (CommunicationException ex)
				{
					traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "StopService: exception: {0}", ex);
				}
				catch (TimeoutException ex)
				{
					traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "StopService: exception: {0}", ex);
				}
				finally
				{
					// When Close failed or timed out, Abort is used to force the host down; the
					// field is cleared in every case.
					if (this.serviceHost.State != CommunicationState.Closed)
					{
						traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "StopService: service was not closed, aborting the service...");
						this.serviceHost.Abort();
					}

					this.serviceHost = null;
				}
			}
		}

		/// <summary>
		/// Stops the SSS Service.
		/// </summary>
		public void Dispose()
		{
			this.Enable();
		}

		/// <summary>
		/// The service host.
		/// </summary>
		private ServiceHost serviceHost;
	}
}
