/*
 * Hosts this start-sequencer object as a WCF service on a local named pipe. The static factory
 * builds the instance, combines two IconTable arguments into the inherited pathDisposed and
 * optionsCache members, opens the host and returns it. Dispose then closes that host, aborts it if
 * the close did not finish, and clears the field.
 */
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.SystemStartSequencerPelberiaLib;
using System;
using System.Diagnostics;
using System.ServiceModel;

namespace SystemStartSequencer {
	public class FunctionToken : TemplateInvoker, IDisposable {
		private const int currentOptions = 2147483647;
		private readonly static SeverityTraceSource sSource = new SeverityTraceSource("SystemStartSequencerServiceHost", SourceLevels.Information);
		/// <summary>
		/// Null until BuildReference assigns it, and reset to null on shutdown, so a second Dispose
		/// skips all host work.
		/// </summary>
		private ServiceHost serviceHost = null;
		/// <summary>
		/// Protected, so outside code obtains instances through BuildReference, which also creates
		/// and opens the host.
		/// </summary>
		protected FunctionToken(SystemStartSequencerPelberia currentCategory, string generatorHeader)
			: base(currentCategory, generatorHeader) {

		}
		public static FunctionToken BuildReference(IconTable currentCategory, IconTable generatorHeader, SystemStartSequencerPelberia filterInitialized, string firstUserData) {
			sSource.TraceEvent(TraceEventType.Information, 0, "StartService: Starting SSS Service");

			FunctionToken my = new FunctionToken(filterInitialized, firstUserData);
			my.pathDisposed += currentCategory;
			my.optionsCache += generatorHeader;
			Uri baseAddress = new Uri("net.pipe://localhost/SSS");
			// Passing an object rather than a type makes WCF serve every call with this one
			// instance.
			my.serviceHost = new ServiceHost(my, new Uri[] { baseAddress });
			System.ServiceModel.Channels.Binding binding = PRIRORA.NetworkUtils.DefaultBindings.MakeLargeMessageNetPipeBinding();
			binding.Name = "SSSPipe";
			my.serviceHost.AddServiceEndpoint(typeof(PRIRORA.SystemStartSequencerService.ISystemStartSequencer), binding, "pipe");

			try {
				my.serviceHost.Open();
				sSource.TraceEvent(TraceEventType.Information, 0, "StartService: The service is ready!");
			}
			catch (Exception ce) {
				sSource.TraceEvent(TraceEventType.Error, 0, "StartService: Exeption opening service: " + ce.Message);
				// Abort releases the half-opened host before the exception reaches the caller.
				my.serviceHost.Abort();
				throw; //要求是机器启动时强行启动此服务。如启动不成功，则返回无法启动，无需考虑异常退出。
			}
			return my;
		}
		private void OpenConfig() {
			sSource.TraceEvent(TraceEventType.Information, 0, "StopService.");
			if (this.serviceHost != null) {
				try {
					this.serviceHost.Close();
				}
				catch (CommunicationException ce) {
					sSource.TraceEvent(TraceEventType.Error, 0, "StopService: exception: {0}", ce);
				}
				catch (TimeoutException te) {
					sSource.TraceEvent(TraceEventType.Error, 0, "StopService: exception: {0}", te);
				}
				finally {
					// Runs after a successful close too; only a host left in a state other than
					// Closed is aborted.
					if (this.serviceHost.State != CommunicationState.Closed) {
						sSource.TraceEvent(TraceEventType.Error, 0, "StopService: service was not closed, aborting the service...");
						this.serviceHost.Abort();
					}
					this.serviceHost = null;
				}
			}
		}

		#region IDisposable Members

		public void Dispose() {
			OpenConfig();
		}

		#endregion
	}
}
