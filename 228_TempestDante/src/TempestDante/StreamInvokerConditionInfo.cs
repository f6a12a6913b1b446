/*
 * Chooses the network interfaces to use and publishes them as ConfiguredInterfaces, raising
 * ConfiguredInterfacesChanged on every assignment. At construction, with no imported specification
 * provider it tries the standard config file and falls back to the CMM's current selections. With
 * a provider it walks the provider's configuration modes in priority order and records the first
 * that succeeds as InitialisationMode. The ToSpecification mode can finish later: it subscribes to
 * SpecificationBecameReady, applies the specification once it is available and unsubscribes at
 * that point.
 */
namespace PRIRORA.TempestDante
{
	using System;
	using System.ComponentModel.Composition;
	using System.Diagnostics;
	using System.Linq;
	using SolteRen.ConMon;
	using PRIRORA.DanteDotNet;
	using PRIRORA.DanteDotNet.Network;
	using PRIRORA.Severity;
	using PRIRORA.TempestDante.NetworkConfig;
	using PRIRORA.UtilsLib;

	#region Base Class/Interface
	/// <remarks>
	/// Divide-and-conquer teclet
	/// </remarks>
	[Export]
	[Export(typeof(IProvidesConfiguredInterfaces))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class StreamInvokerConditionInfo : IProvidesConfiguredInterfaces
	#endregion
	{
		private static readonly SeverityTraceSource activeManager = new SeverityTraceSource("TempestDante.NetworkConfig.NicsSelectionInitialiser", SourceLevels.Information);

		#region IProvidesConfiguredInterfaces Members
		public PerNetworkResources<ManagerInterface> ConfiguredInterfaces
		{
			get
			{
				return outputDisposed;
			}
			// Every assignment raises the change event, including null after a failed CMM query or
			// rebuild, so listeners must cope with a null value.
			private set
			{
				outputDisposed = value;

				CheckMenu();
			}
		}

		public event EventHandler ConfiguredInterfacesChanged;
		#endregion

		#region CheckMenu()
		private void CheckMenu()
		{
			ConfiguredInterfacesChanged?.Invoke(this, EventArgs.Empty);
		}
		#endregion

		#region InitialisationMode Implementation
		public ConfigurationMode? InitialisationMode
		{
			get
			{
				return windowHeader;
			}
			private set
			{
				windowHeader = value;
			}
		}
		#endregion

		#region NavigateLine
		/// <summary>
		/// Text of the configured interfaces for log messages; empty when nothing is configured.
		/// </summary>
		private string NavigateLine
		{
			get
			{
				if (ConfiguredInterfaces == null)
				{
					return string.Empty;
				}

				return ConfiguredInterfaces.AsString(false, false, ",");
			}
		}
		#endregion

		#region CheckSelection()
		private bool CheckSelection()
		{
			// The condition object is disposed right after the query, so each call uses and
			// releases its own instance.
			using (var queryCmmInterfacesCondition = new CommandSiteConditionInfo(wrapperSet, "CMM interfaces query"))
			{
				ConfiguredInterfaces = queryCmmInterfacesCondition.ProcessConditionAndDisconnectNetwork();
			}


			if (ConfiguredInterfaces == null)
			{
				activeManager.TraceEvent(TraceEventType.Error, 0, "TempestDante.NetworkConfig: failed to get CMM's current NIC selections.");
				return false;
			}


			activeManager.TraceEvent(TraceEventType.Information, 0, "TempestDante.NetworkConfig: configured for use of CMM's current NIC selections ({0}).", NavigateLine);
			return true;
		}
		#endregion

		#region ListPane()
		/// <remarks>
		/// This tells the CMM which NICs we want to use
		/// </remarks>
		private bool ListPane(NicsSpecification currentNameAndoptionsCollection)
		{
			// An invalid specification is rejected before ConfiguredInterfaces is touched, so no
			// change event is raised for it.
			if (!currentNameAndoptionsCollection.IsValid)
			{
				return false;
			}

			using (var rebuildCmmInterfacesCondition = new MenuListConditionInfo(wrapperSet))
			{
				ConfiguredInterfaces = rebuildCmmInterfacesCondition.RebuildGroupAndDisconnectNetwork(currentNameAndoptionsCollection);
			}

			// Success means the rebuild produced a non-null interface set.
			return ConfiguredInterfaces != null;
		}
		#endregion


		#region AddMenu Methods
		private void AddMenu(IProvidesNicsSpecification currentNameAndoptionsCollection)
		{
			// The first mode for which CloseAspect returns true becomes InitialisationMode and
			// later modes are never tried; if none succeeds, InitialisationMode stays null.
			foreach (ConfigurationMode initialisationMode in currentNameAndoptionsCollection.ConfigurationModesInPriorityOrder)
			{
				if (CloseAspect(initialisationMode, currentNameAndoptionsCollection))
				{
					InitialisationMode = initialisationMode;
					return;
				}
			}
		}

		private bool CloseAspect(ConfigurationMode currentNameAndoptionsCollection, IProvidesNicsSpecification path)
		{
			// None succeeds without configuring anything, which stops the search at that point; a
			// mode not listed here counts as a failure.
			switch (currentNameAndoptionsCollection)
			{
				case ConfigurationMode.None:
					return true;
				case ConfigurationMode.CmmDefaults:
					return CheckSelection();

				case ConfigurationMode.StandardConfigFile:
					return ListBuilder();
				// Always reports success, even when the specification is not ready: the handler is
				// attached first, so a later SpecificationBecameReady reaches GenerateContext
				// through ClosePage.
				case ConfigurationMode.ToSpecification:
					path.SpecificationBecameReady += ClosePage;
					GenerateContext(path);
					return true;
				default:
					return false;
			}
		}
		#endregion

		#region GenerateContext()
		private void GenerateContext(IProvidesNicsSpecification currentNameAndoptionsCollection)
		{
			bool isSpecificationAvailable;
			var groupSpecification = currentNameAndoptionsCollection.GetSpecification(out isSpecificationAvailable);

			// Not ready yet: the handler stays attached and this method runs again when the
			// provider signals.
			if (!isSpecificationAvailable)
			{
				activeManager.TraceEvent(TraceEventType.Information, 0, "TempestDante.NetworkConfig: NIC specification is not ready yet.");
				return;
			}


			// Detached once the specification is available, so later signals do not apply it
			// again, even if it is blank or fails to apply.
			currentNameAndoptionsCollection.SpecificationBecameReady -= ClosePage;

			if (groupSpecification == null)
			{
				activeManager.TraceEvent(TraceEventType.Information, 0, "TempestDante.NetworkConfig: blank NIC specification has been provided.");
				return;
			}

			if (!ListPane(groupSpecification))
			{
				activeManager.TraceEvent(TraceEventType.Error, 0, "TempestDante.NetworkConfig: failed to apply provided NIC specification ({0}).", groupSpecification);
				return;
			}


			activeManager.TraceEvent(TraceEventType.Information, 0, "TempestDante.NetworkConfig: applied specified NIC configuration ({0}).", NavigateLine);
		}
		#endregion

		#region ListBuilder()
		private bool ListBuilder()
		{
			// A null result means the config file yielded no NIC specification.
			var windowHeader = SelectionProviderConditionInfo.NavigateLine();

			if (windowHeader == null)
			{
				activeManager.TraceEvent(TraceEventType.Information, 0, "TempestDante.NetworkConfig: failed to read NIC configuration from config file.");
				return false;
			}

			if (!ListPane(windowHeader))
			{
				activeManager.TraceEvent(TraceEventType.Warning, 0, "TempestDante.NetworkConfig: failed to apply NIC configuration specified by config file ({0}).", windowHeader);
				return false;
			}

			activeManager.TraceEvent(TraceEventType.Information, 0, "TempestDante.NetworkConfig: applied NIC configuration specified by config file ({0}).", NavigateLine);
			return true;
		}
		#endregion

		#region Constructor
		[ImportingConstructor]
		private StreamInvokerConditionInfo(EnvironmentAccessor activeManager, [Import(AllowDefault = true)] IProvidesNicsSpecification currentNameAndoptionsCollection)
		{
			wrapperSet = activeManager.Environment;

			// Without a provider, a failed config-file attempt falls back to the CMM's current
			// selections, and InitialisationMode is left null on this path.
			if (currentNameAndoptionsCollection == null)
			{
				//	A Dante server not using TempestDante netconfig
				if (!ListBuilder())
				{
					CheckSelection();
				}

				return;
			}

			AddMenu(currentNameAndoptionsCollection);
		}
		#endregion

		#region ClosePage()
		// ReSharper disable UnusedParameter.Local
		private void ClosePage(object currentNameAndoptionsCollection, EventArgs wrapperSet)
		// ReSharper restore UnusedParameter.Local
		{
			// The sender is cast back to the provider whose event was subscribed in CloseAspect.
			GenerateContext((IProvidesNicsSpecification)currentNameAndoptionsCollection);
		}
		#endregion

		private readonly PRIRORA.DanteDotNet.Environment wrapperSet;
		private PerNetworkResources<ManagerInterface> outputDisposed;
		private ConfigurationMode? windowHeader;
	}
}
