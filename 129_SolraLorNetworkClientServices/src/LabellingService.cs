/*
 * Exposes, per client session, remote operations that register, update and deregister the label id
 * associated with an address, each forwarding to LabellingManager.Instance under
 * LabellingSystemId.DOMAIN. Every operation sets a thread debug name on entry and clears it in
 * finally, traces the request at Verbose level, and turns any exception into a logged error and a
 * false result. Callers therefore see false both when the manager refuses and when something
 * throws. The nested Descriptor lets the composition container find the class as a service.
 */
using System;
using System.ServiceModel;
using PRIRORA.RemotingFramework;
using PRIRORA.RemotingFramework.Services;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.Remote.Services;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// PerSession gives each client session its own instance; the fields declared here are const or
    /// static, so shared labelling state lives in LabellingManager.Instance rather than in the
    /// session object.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class LabellingService : PRIRORA.NetworkUtils.Platform.KeepAliveService, PRIRORA.SolraLor.Remote.Labelling.ILabellingService
    {
        public const int InterfaceVersion = 1;

        #region Implementation of ILabellingService

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("LabellingService");

        int PRIRORA.SolraLor.Remote.Labelling.ILabellingService.LabellingServiceVersion()
        {
            return InterfaceVersion;
        }

        bool PRIRORA.SolraLor.Remote.Labelling.ILabellingService.RegisterLabelAssociation(Address address, ushort labelId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("LabellingService.RegisterLabelAssociation");

                Log.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, string.Format("Received instruction to register associated address: {0} with label id {1}.", address, labelId));
                // Register and update build the same LabelAssociation from address and labelId;
                // whether an address may be registered or updated is decided inside the manager's
                // Try methods, not here.
                bool result = LabellingManager.Instance.TryRegisterLabelAssociation(LabellingSystemId.DOMAIN, new LabelAssociation(address, labelId));

                return result;
            }
            catch (Exception e)
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("RegisterLabelAssociation: Encountered exception: {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            // Reached only after an exception has been caught and logged, by which time the
            // finally block has already cleared the debug name.
            return false;
        }

        bool PRIRORA.SolraLor.Remote.Labelling.ILabellingService.UpdateLabelAssociation(Address address, ushort labelId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("LabellingService.UpdateLabelAssociation");

                Log.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, string.Format("Received instruction to update associated address: {0} with new label id {1}.", address, labelId));
                bool result = LabellingManager.Instance.TryUpdateLabelAssociation(LabellingSystemId.DOMAIN, new LabelAssociation(address, labelId));

                return result;
            }
            catch (Exception e)
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("UpdateLabelAssociation: Encountered exception: {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        bool PRIRORA.SolraLor.Remote.Labelling.ILabellingService.DeregisterLabelAssociation(Address address)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("LabellingService.DeregisterLabelAssociation");

                Log.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, string.Format("Received instruction to de-register associated address: {0}.", address));
                // Deregistration is keyed by address alone, so no label id is needed to remove an
                // association.
                bool result = LabellingManager.Instance.TryDeregisterLabelAssociation(LabellingSystemId.DOMAIN, address);

                return result;
            }
            catch (Exception e)
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("DeregisterLabelAssociation: Encountered exception: {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        #endregion

        #region Descriptor type

        /// <summary>
        /// The MEF export under IDescribesService pairs LabellingService with the ILabellingService
        /// contract it implements, so composition can discover it.
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<LabellingService, PRIRORA.SolraLor.Remote.Labelling.ILabellingService> { }

        #endregion
    }
}
