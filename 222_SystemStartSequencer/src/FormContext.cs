/*
 * Hosts the object itself as a WCF service over a local named pipe: BuildOptions builds the
 * instance, attaches the two PaneStack handlers, opens a ServiceHost and returns the instance only
 * once the host is open. Dispose shuts the host down through StopService, which falls back to
 * Abort when a graceful close does not finish.
 */
namespace SystemStartSequencer
{
	using PRIRORA.NetworkUtils.Platform;
	using PRIRORA.Severity;
	using PRIRORA.SystemStartSequencerService;
	using PRIRORA.SystemStartSequencerPelberiaLib;
	using System;
	using System.Diagnostics;
	using System.ServiceModel;

	public class FormContext : PluginInfo, IDisposable
	{
		private const int MaxValue = int.MaxValue;

		private ServiceHost? serviceHost;

		protected FormContext(SystemStartSequencerPelberia pelberia, string name) : base(pelberia, name)
		{
		}

		private static readonly SeverityTraceSource trace = new("SystemStartSequencerServiceHost", SourceLevels.Information);

		public static FormContext BuildOptions(PaneStack managerHandler, PaneStack generatorHandler, SystemStartSequencerPelberia pelberia, string name)
		{
			FormContext.trace.TraceEvent(TraceEventType.Information, 0, "StartService: Starting SSS Service");
			FormContext result = new(pelberia, name);
			result.managerCache += managerHandler;
			result.generatorMap += generatorHandler;

			var baseAddress = new Uri("net.pipe://localhost/SSS");
			// Passing the instance rather than a type makes this one object serve every call on
			// the endpoint.
			result.serviceHost = new ServiceHost(result, new Uri[] { baseAddress });

			var binding = DefaultBindings.MakeLargeMessageNetPipeBinding();
			binding.Name = "SSSPipe";
			result.serviceHost.AddServiceEndpoint(typeof(ISystemStartSequencer), binding, "pipe");

			try
			{
				result.serviceHost.Open();
				FormContext.trace.TraceEvent(TraceEventType.Information, 0, "StartService: The service is ready!");
			}
			catch (Exception ex)
			{
				FormContext.trace.TraceEvent(TraceEventType.Error, 0, "StartService: Exeption opening service: " + ex.Message);
				// Abort releases the half-opened host before the original exception is rethrown,
				// so no instance is returned.
				result.serviceHost.Abort();
				throw;
			}
			return result;
		}

		private void StopService()
		{
			trace.TraceEvent(TraceEventType.Information, 0, "StopService.");
			if (serviceHost is not null)
			{
				try
				{
					serviceHost.Close();
				}
				catch (CommunicationException ex)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "StopService: exception: {0}", ex);
				}
				catch (TimeoutException ex2)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "StopService: exception: {0}", ex2);
				}
				finally
				{
					// This also runs after a successful close. Any other state is forced shut with
					// Abort. Setting the field to null makes a later Dispose do nothing.
					if (serviceHost.State != CommunicationState.Closed)
					{
						trace.TraceEvent(TraceEventType.Error, 0, "StopService: service was not closed, aborting the service...");
						serviceHost.Abort();
					}
					serviceHost = null;
				}
			}
		}

		public void Dispose()
		{
			StopService();
		}
	}
}
