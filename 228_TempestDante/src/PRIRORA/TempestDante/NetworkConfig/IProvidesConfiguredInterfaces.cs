/*
 * Declares what a provider of configured network interfaces exposes: the initialisation mode,
 * per-network manager interfaces, and an event raised when they change.
 */
using System;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using SolteRen.ConMon;

namespace PRIRORA.TempestDante.NetworkConfig
	{
	public interface IProvidesConfiguredInterfaces
		{
		ConfigurationMode? InitialisationMode { get ; }

		PerNetworkResources<ManagerInterface> ConfiguredInterfaces { get ; }

		event EventHandler ConfiguredInterfacesChanged ;
		}
	}
