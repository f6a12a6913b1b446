using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.Browsing;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante
	{
	/// <summary>
	/// Exported as a server bootstrap component, it starts browsing when MEF has satisfied its
	/// imports and again whenever the configured network interfaces change. Each attempt first
	/// starts the imported environments, then asks NicsSelectionInitialiser which interface indices
	/// to use. With no indices it stops there; otherwise it swaps in a new browsing controller and
	/// passes the indices to service discovery. SortDatabase stops the controller, service
	/// discovery's browse timer and the environments.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class TemplateResolverConditionSet : IPartImportsSatisfiedNotification, IServerBootstrapComponent
		{
		[ ImportingConstructor]
		private TemplateResolverConditionSet([ImportMany] IEnumerable<TempestDanteEnvironment> environments)
			{
			TraceConstruction();
			this.environments = environments.ToArray() ;
			// The handler is not removed anywhere in this class, so every later change event runs
			// StartBrowsing again.
			NicsSelectionInitialiser.Instance.ConfiguredInterfacesChanged += OnConfiguredInterfacesChanged ;
			}

		public void TraceConstruction()
			{
			this.TraceConstructionExtension();
			}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("TempestDante.Construction.Initialiser", SourceLevels.Information) ;

		void IPartImportsSatisfiedNotification.OnImportsSatisfied()
			{
			StartBrowsing();
			}

		private void OnConfiguredInterfacesChanged(object sender, EventArgs e)
			{
			StartBrowsing();
			}

		/// <summary>
		/// Returns null in three cases: configuration is switched off, the specification is still
		/// awaited, or no interfaces are configured. StartBrowsing skips browsing in all of them.
		/// For example, configured interfaces with indices 1 and 3 yield [1, 3].
		/// </summary>
		private int[] GetNetworkIndices()
			{
			if (NicsSelectionInitialiser.Instance.DoNotConfigure())
				{
				trace.TraceEvent(TraceEventType.Warning, 0, "TempestDante.Browsing: browsing will not be undertaken.");
				return null ;
				}
			if (NicsSelectionInitialiser.Instance.IsStillWaitingForSpecification())
				{
				trace.TraceEvent(TraceEventType.Information, 0, "TempestDante.Browsing: browsing can not be undertaken yet.");
				return null ;
				}

			int[] networkIndices;
			
			var resources = NicsSelectionInitialiser.Instance.ConfiguredInterfaces ;
			if (resources != null)
				{
				var interfaces = resources.Select(m => m.Value).ToArray();
				
				trace.TraceEvent(TraceEventType.Information, 0, "TempestDante.Browsing: browsing will use {0}.", interfaces.Select(m => m.Name).AsString(false, true, " "));
				networkIndices = interfaces.Select(m => m.Index).ToArray();
				}
			else
				{
				trace.TraceEvent(TraceEventType.Information, 0, "TempestDante.Browsing: explicit network interface configuration has not been carried out; browsing will use defaults.");
				networkIndices = null ;
				}

			return networkIndices ;
			}

		private void StartBrowsing()
			{
			// The environments start before the index check, so they run even when browsing is
			// skipped. The environmentsStarted flag turns repeat calls into no-ops.
			StartEnvironments();
			var networkIndices = GetNetworkIndices();
			if (networkIndices == null)
				{
				return ;
				}
			// Each call stops the previous controller before replacing it, so only the latest
			// runs and is stopped later.
			browsingController?.FormatVector();
			browsingController = new TreeNodeStreamConditionSet(SymbolListConditionSet.AttachDialog, environments, networkIndices);
			browsingController.ResolveSymbol();
			ServiceDiscoveryManager.Instance.SetNetworkIndices(networkIndices);
			}


		/// <summary>
		/// Only the latest controller exists to stop, because StartBrowsing stops each previous one
		/// when it replaces it.
		/// </summary>
		public void SortDatabase()
			{
			if (browsingController != null)
				{
				browsingController.FormatVector();
				}
			ServiceDiscoveryManager.Instance.BrowseStopTimer();
			StopEnvironments();
			}

		private void StartEnvironments()
			{
			if (environmentsStarted)
				{
				return ;
				}
			foreach (var t in environments)
				{
				t.IncreaseConnection();
				}
			environmentsStarted = true;
			}

		private void StopEnvironments()
			{
			foreach (var t in environments)
				{
				t.DisableClient();
				}
			// Clearing the flag lets a later StartBrowsing start the environments again.
			environmentsStarted = false;
			}

		private readonly TempestDanteEnvironment[] environments ;
		private TreeNodeStreamConditionSet browsingController ;
		private bool environmentsStarted ;
		}
	}
