/*
 * Bootstrap component exported through MEF that prepares the Dante environment when constructed.
 * It checks the "DanteDiscovery" and "conmon" services and restarts any that is not running. It
 * then starts network interface configuration and hooks its completion event. Each initialisation
 * attempt waits until configuration is complete, tears down the environment, and re-inserts the
 * component unless interfaces will never configure. The disposed flag makes sure the teardown runs
 * at most once between insertions.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.UtilsLib.ServiceManager;

namespace PRIRORA.TempestDante
{
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class Initialiser : IServerBootstrapComponent
	{
		private readonly TempestDanteEnvironment environment;
		private bool disposed;
		private readonly object initialiseLock = new object();

		[ImportingConstructor]
		private Initialiser([Import]TempestDanteEnvironment environment)
		{
			TraceConstruction();
			this.environment = environment;
			TestDatabase();

			NetworkInterfaceManager.ConfigureNetworkInterfaces();
			// Initialise reruns each time configuration completes; the direct call below covers
			// configuration that has already finished.
			NetworkInterfaceManager.NetworkInterfaceConfigurationCompleted += SetServices;

			Initialise();
		}

		public void TraceConstruction()
		{
			this.TraceConstructionExtension();
		}

		private static void TestDatabase()
		{

			var result = ServiceManagement.GetServiceStatus("DanteDiscovery");

			// A failed start is only traced, so construction carries on without the service.
			if (result != ServiceStatus.Running)
			{
				ServiceManagement.RestartServiceAsync("DanteDiscovery");

				// Waits with a timeout of 1000 for the restarted service to report Running.
				var status = ServiceManagement.WaitForServiceStatus("DanteDiscovery", ServiceStatus.Running, 1000);

				if (status != ServiceStatus.Running)
				{
					traceSource.TraceEvent(TraceEventType.Error, 0, "Unable to start Dante discovery service.");
				}
			}

			result = ServiceManagement.GetServiceStatus("conmon");

			if (result != ServiceStatus.Running)
			{
				ServiceManagement.RestartServiceAsync("conmon");

				var status = ServiceManagement.WaitForServiceStatus("conmon", ServiceStatus.Running, 1000);

				if (status != ServiceStatus.Running)
				{
					traceSource.TraceEvent(TraceEventType.Error, 0, "Unable to start Dante ConMon service.");
				}
			}

		}
		private void Initialise()
		{
			// Serialises the constructor call and event-driven calls so that teardown and
			// insertion never interleave.
			lock (initialiseLock)
			{
				if (!NetworkInterfaceManager.NetworkInterfaceConfigurationIsComplete)
				{
					return;
				}

				// Does nothing when disposed is already true, so a repeated completion event skips
				// straight to re-insertion.
				Dispose();

				if (NetworkInterfaceManager.WillNotConfigureNetworkInterfaces)
				{
					traceSource.TraceInformation("Network interfaces will not configure, so not starting browsing.");
					// Leaves disposed true, so later calls skip the teardown.
					return;
				}

				this.environment.InsertComponent();
				// Clearing the flag lets the next Initialise tear this insertion down first.
				disposed = false;
			}
		}

		private void SetFunction()
		{
			this.environment.JoinBitmap();
			this.SendDisplay();
		}

		private void Dispose()
		{
			if (disposed)
			{
				return;
			}
			disposed = true;

			this.environment.ClearStore();
			this.environment.AllocateImage();
			this.environment.AddAspect();
			this.environment.SaveConnection();
		}

		private void SendDisplay()
		{
			this.environment.ToggleWindow();
			this.environment.OpenFile();
			this.environment.DeleteNetwork();
			this.environment.CloneView();

			// Marks the environment as live again, so the next Dispose tears it down.
			disposed = false;
		}


		private void SetServices(object o, EventArgs e)
		{
			Initialise();
		}

		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TempestDante.Construction.Initialiser", SourceLevels.Information);
	}
}
