/*
 * Exposes, per client session, remote operations that create and destroy logical devices and
 * rebind a logical component's alias. Creation and removal go through the LogicalDevicesRegistry,
 * and the DomainsManager resolves addresses to domains and names for checks and log text.
 * Destruction first drops any DOMAIN label association held by LabellingManager.Instance. Both
 * registry and manager are read from TextFileLoaderDriveConverter.Instance.DisableStream on every
 * access. Each operation brackets its work with a thread debug name and turns exceptions into a
 * logged error and a failure value.
 */
using System;
using System.Linq;
using System.ServiceModel;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.Remote.Services;
using PRIRORA.RemotingFramework;
using PRIRORA.RemotingFramework.Services;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.Severity;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	internal sealed class LogicalsFactoryService : PRIRORA.NetworkUtils.Platform.KeepAliveService, PRIRORA.SolraLor.Remote.Logicals.ILogicalsFactoryService
    {
        #region Constants
        // Interface version

        public const int InterfaceVersion = 1;

        #endregion

		private static readonly SeverityTraceSource Log = new SeverityTraceSource("LogicalsFactoryService", System.Diagnostics.SourceLevels.Information);

        #region Properties

        /// <summary>
        /// Not cached: every read goes back through the singleton, so a change to what
        /// DisableStream returns is picked up on the next call; LogicalDevices below works the same
        /// way.
        /// </summary>
        private static DomainsManager DomainsManager
		{
			get { return TextFileLoaderDriveConverter.Instance.DisableStream.Domains; }
		}

		private LogicalDevicesRegistry LogicalDevices
		{
			get { return TextFileLoaderDriveConverter.Instance.DisableStream.LogicalDevicesRegistry; }
		}

		#endregion

		#region ILogicalsFactoryService implementation

		int PRIRORA.SolraLor.Remote.Logicals.ILogicalsFactoryService.LogicalsFactoryServiceVersion()
		{
			return InterfaceVersion;
		}

        Address PRIRORA.SolraLor.Remote.Logicals.ILogicalsFactoryService.CreateLogical(LogicalDevice device)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("LogicalsFactoryService.CreateLogical");

                Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Creating {0}.", device);

                // Register the device
                Slot component = LogicalDevices.RegisterLogicalDevice(device);
                if (component == null)
                {
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to register {0}.", device);
                    // Address.FullyMasked is the failure value. The catch path returns it as well,
                    // so a caller cannot tell a refused registration from an exception.
                    return Address.FullyMasked;
                }
                // Lookup turns the new slot's address into its domain name only for this log
                // entry; the address itself is what the caller receives.
                Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Registered {0} for {1}.", DomainsManager.Lookup(component.Address), device);

                // Return the address
                return component.Address;
            }
            catch (Exception e)
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("CreateLogical: Encountered exception: {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return Address.FullyMasked;
        }

        bool PRIRORA.SolraLor.Remote.Logicals.ILogicalsFactoryService.DestroyLogical(Address address)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("LogicalsFactoryService.DestroyLogical");

                // This runs before the domain is checked, so any label association for the address
                // is dropped even if a later step returns false, and this step is not undone. A
                // missing association is logged at Information level and does not fail the call.
                if (LabellingManager.Instance.TryDeregisterLabelAssociation(LabellingSystemId.DOMAIN, address))
                {
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                        string.Format("Successfully de-registered label association for deleted logical {0}.", address));
                }
                else
                {
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                        string.Format("Unable to de-register a label association for deleted logical {0}.", address));
                }

                Domain component = DomainsManager.GetDomain(address);
                if (component == null)
                {
                    return false;
                }
                // Get the name of the device, for diagnostic purposes
                DomainName componentName = DomainsManager.Lookup(component.Address);
                // A domain whose name is DomainName.Blank is not deleted: the method returns false
                // before the registry is touched.
                if (componentName == DomainName.Blank)
                {
                    return false;
                }

                Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Deleting {0} as a logical device.", componentName);

                // De-register the device
                if (!LogicalDevices.DeregisterLogicalDevice(address))
                {
                    // The registry's refusal is logged as a warning, and the label association
                    // removed above stays removed.
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to delete {0} as a logical device.", componentName);
                    return false;
                }

                // Return the answer
                return true;
            }
            catch (Exception e)
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("DestroyLogical: Encountered exception: {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

		bool PRIRORA.SolraLor.Remote.Logicals.ILogicalsFactoryService.ReplaceLogicalComponentAlias(Address logicalAddress, Address aliasAddress)
		{
			try
			{
                ThreadManager.AddAndSetDebugName("LogicalsFactoryService.ReplaceLogicalComponentAlias");

				// Find the two relevant Components
				Domain alias = DomainsManager.GetDomain(aliasAddress);
				// The as-cast yields null both when no domain exists at logicalAddress and when
				// that domain is not a Component; either case returns false. Only the logical side
				// is checked: the alias domain, null included, is passed to
				// ReconfigureLogicalComponentAlias as looked up, and that call's result is
				// returned.
				Component source = DomainsManager.GetDomain(logicalAddress) as Component;
				if (source == null)
				{
					return false;
				}

				// Go
				return LogicalDevices.ReconfigureLogicalComponentAlias(source, alias);
			}
			catch (Exception e)
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("ReplaceLogicalComponentAlias: Encountered exception: {0}", e));
			}
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

		#endregion

		#region Descriptor class

		/// <summary>
		/// The MEF export under IDescribesService pairs LogicalsFactoryService with its
		/// ILogicalsFactoryService contract for discovery.
		/// </summary>
		[System.ComponentModel.Composition.Export(typeof(IDescribesService))]
		private class Descriptor : ServiceDescriptor<LogicalsFactoryService, PRIRORA.SolraLor.Remote.Logicals.ILogicalsFactoryService> { }

		#endregion
	}
}
