/*
 * Remote operations register, update and remove the label id tied to a network address, and each
 * one forwards to the shared LabellingManager under the well-known labelling system. Each
 * operation traces the request, delegates to the manager and returns the manager's boolean result.
 * Any exception is traced as an error and turned into false, so a caller cannot tell a refused
 * request from a failure. The nested Descriptor is exported for ServiceHostBootstrapper, which
 * builds and opens the hosted service from it.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor.Remote.Labelling;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ComponentModel.Composition;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// With per-session instancing, WCF creates one LabellingService per client session. The class
    /// declares no instance fields, so it keeps no state of its own between calls.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    sealed class LabellingService : KeepAliveService, ILabellingService, IKeepAlive
    {
        public LabellingService() { }

        public const int Version = 1;

        static readonly SeverityTraceSource trace = new SeverityTraceSource("LabellingService");

        int ILabellingService.LabellingServiceVersion() { return Version; }

        bool ILabellingService.RegisterLabelAssociation(Address address, ushort labelId)
        {
            try
            {
                // The debug name set here is cleared in the finally block, so it is removed on the
                // success return, on the caught-exception path and on any other exit.
                ThreadManager.AddAndSetDebugName("LabellingService.RegisterLabelAssociation");
                LabellingService.trace.TraceEvent(TraceEventType.Verbose, 0,
                    string.Format("Received instruction to register associated address: {0} with label id {1}.",
                                  address, labelId));
                // A new LabelAssociation pairs the address with the label id. The manager's Try
                // result is returned as is, so false from this line means the manager declined,
                // not that an exception occurred.
                return LabellingManager.Instance.TryRegisterLabelAssociation(LabellingSystemId.WellKnown,
                                                                             new LabelAssociation(address,
                                                                                                  labelId));
            }
            catch (Exception e)
            {
                LabellingService.trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format("RegisterLabelAssociation: Encountered exception: {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            // Reached only after an exception was caught and traced.
            return false;
        }

        bool ILabellingService.UpdateLabelAssociation(Address address, ushort labelId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("LabellingService.UpdateLabelAssociation");
                LabellingService.trace.TraceEvent(TraceEventType.Verbose, 0,
                    string.Format("Received instruction to update associated address: {0} with new label id {1}.",
                                  address, labelId));
                // Update sends the same address and label pair as register. Whether the address
                // must already be associated is decided by TryUpdateLabelAssociation, not here.
                return LabellingManager.Instance.TryUpdateLabelAssociation(LabellingSystemId.WellKnown,
                                                                           new LabelAssociation(address,
                                                                                                labelId));
            }
            catch (Exception e)
            {
                LabellingService.trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format("UpdateLabelAssociation: Encountered exception: {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return false;
        }

        bool ILabellingService.DeregisterLabelAssociation(Address address)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("LabellingService.DeregisterLabelAssociation");
                trace.TraceEvent(TraceEventType.Verbose, 0,
                                      string.Format(
                                          "Received instruction to de-register associated address: {0}.",
                                          address));
                // Only the address is needed to remove an association; the label id it held is not
                // sent.
                return LabellingManager.Instance.TryDeregisterLabelAssociation(LabellingSystemId.WellKnown,
                                                                               address);
            }
            catch (Exception e)
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format("DeregisterLabelAssociation: Encountered exception: {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return false;
        }

        /// <summary>
        /// MEF exports this descriptor as an IDescribesService. ServiceHostBootstrapper imports
        /// every such export and calls BuildAndOpenManagedService on each, which is how this
        /// service gets hosted.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<LabellingService, ILabellingService>
        {
        }

    }
}
