/*
 * Exposes register, update and deregister of label associations as a per-session remote service.
 * Each call passes the address, and the label id where given, to the shared LabellingManager under
 * the Network labelling system. Every operation has the same shape: set a thread debug name, log
 * the request, delegate, and turn any exception into a logged error and a false result. The debug
 * name is cleared in a finally block so it does not outlive the call. The nested descriptor is
 * exported through MEF so the bootstrap can discover, build and open this service.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor.Remote.Labelling;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	internal sealed class LabellingService : KeepAliveService, ILabellingService
	{
		public const Int32 Version = 1;

		readonly static SeverityTraceSource log = new SeverityTraceSource(nameof(LabellingService));

		Int32 ILabellingService.LabellingServiceVersion() => Version;

		Boolean ILabellingService.RegisterLabelAssociation(Address address, UInt16 labelId)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("LabellingService.RegisterLabelAssociation");

				log.TraceEvent(TraceEventType.Verbose, default, $"Received instruction to register associated address: {address} with label id {labelId}.");

				// The manager's result is returned directly. A false here means the manager
				// declined the association, and callers cannot tell it apart from the false
				// returned after an exception.
				return LabellingManager.Instance.TryRegisterLabelAssociation(LabellingSystemId.Network, new LabelAssociation(address, labelId));
			}
			catch (Exception e)
			{
				log.TraceEvent(TraceEventType.Error, default, $"{nameof(ILabellingService.RegisterLabelAssociation)}: Encountered exception: {e}");
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}

			// Reached only when an exception was caught, since the try block returns on every
			// other path.
			return false;
		}

		Boolean ILabellingService.UpdateLabelAssociation(Address address, UInt16 labelId)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("LabellingService.UpdateLabelAssociation");

				log.TraceEvent(TraceEventType.Verbose, default, $"Received instruction to update associated address: {address} with new label id {labelId}.");

				return LabellingManager.Instance.TryUpdateLabelAssociation(LabellingSystemId.Network, new LabelAssociation(address, labelId));
			}
			catch (Exception e)
			{
				log.TraceEvent(TraceEventType.Error, default, $"{nameof(ILabellingService.UpdateLabelAssociation)}: Encountered exception: {e}");
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}

			return false;
		}

		Boolean ILabellingService.DeregisterLabelAssociation(Address address)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("LabellingService.DeregisterLabelAssociation");

				log.TraceEvent(TraceEventType.Verbose, default, $"Received instruction to de-register associated address: {address}.");

				return LabellingManager.Instance.TryDeregisterLabelAssociation(LabellingSystemId.Network, address);
			}
			catch (Exception e)
			{
				log.TraceEvent(TraceEventType.Error, default, $"{nameof(ILabellingService.DeregisterLabelAssociation)}: Encountered exception: {e}");
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}

			return false;
		}


		[Export(typeof(IDescribesService))]
		class LabellingServiceDescriptor : ServiceDescriptor<LabellingService, ILabellingService>
		{ }
	}
}
