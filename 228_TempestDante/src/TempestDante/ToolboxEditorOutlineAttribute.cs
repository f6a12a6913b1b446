/*
 * Exported bootstrap component that starts the Dante environment once network interface
 * configuration is complete. The constructor begins interface configuration, subscribes to its
 * completion event, and then tries to start at once in case configuration has already finished.
 * StartIfReady, under a lock, runs the one-time initialisation and then builds the selection
 * unless interfaces will not configure. Deinitialise undoes the initialisation steps and clears
 * the flag so they can run again.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.TempestDante
{
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class ToolboxEditorOutlineAttribute : IServerBootstrapComponent
	{
		private readonly TempestDanteEnvironment environment;
		private readonly object syncLock = new object();
		/// <summary>
		/// Set by InitialiseOnce and cleared by Deinitialise; it keeps repeated starts from
		/// repeating the initialisation steps.
		/// </summary>
		private bool initialised;

		[ImportingConstructor]
		private ToolboxEditorOutlineAttribute([Import]TempestDanteEnvironment environment)
		{
			TraceConstruction();
			this.environment = environment;

			NetworkInterfaceManager.ConfigureNetworkInterfaces();

			// Allow configuration of network interfaces AFTER init.
			NetworkInterfaceManager.NetworkInterfaceConfigurationCompleted += this.OnNetworkInterfaceConfigurationCompleted;

			StartIfReady();
		}

		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource("TempestDante.Construction.Initialiser", SourceLevels.Information);

		public void TraceConstruction()
		{
			this.TraceConstructionExtension();
		}

		#region -- Process control --
		private void StartIfReady()
		{
			lock (syncLock)
			{
				// Check if network interface configuration is complete before starting browsing.
				if (!NetworkInterfaceManager.NetworkInterfaceConfigurationIsComplete) return;

				// Initialisation runs even when interfaces will not configure; only BuildSelection
				// is skipped in that case.
				this.InitialiseOnce();

				if (NetworkInterfaceManager.WillNotConfigureNetworkInterfaces)
				{
					trace.TraceInformation("Network interfaces will not configure, so not starting browsing.");
					// Don't start, configuration of network interfaces has failed/not been completed.
					return;
				}

				environment.BuildSelection();
			}
		}

		private void Reset()
		{
			environment.UpdateToolbar();
			this.Deinitialise();
		}

		private void InitialiseOnce()
		{
			if (initialised) return;
			initialised = true;

			// We can now do full initialisation.
			environment.DetachDirectory();
			environment.CloseAssistant();
			environment.SelectAddin();
			environment.ChangeVector();
		}

		private void Deinitialise()
		{
			environment.FormatOutline();
			environment.RemovePlugin();
			environment.DisconnectPackage();
			environment.SaveAssembly();

			initialised = false;
		}
		#endregion

		/// <summary>
		/// Each completion goes through StartIfReady, where InitialiseOnce does nothing after its
		/// first run but BuildSelection is called again.
		/// </summary>
		private void OnNetworkInterfaceConfigurationCompleted(object sender, EventArgs e)
		{
			this.StartIfReady();
		}
	}
}
