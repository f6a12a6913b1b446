/*
 * Passes remote requests to register, update or remove an association between an address and a
 * label on to LabellingManager.Instance. All three requests are always made under
 * LabellingSystemId.Host. Each method logs the request at Verbose level and returns the manager's
 * Try result unchanged, so a rejected request shows up only as false. No state is held per
 * session.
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

namespace PRIRORA.SolraLor.NetworkClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class LabellingService : KeepAliveService, ILabellingService
    {
        public const int Version = 1;

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("LabellingService", SourceLevels.Verbose);

        int ILabellingService.LabellingServiceVersion()
        {
            return Version;
        }

        /// <summary>
        /// Because labelId is a ushort, the values a client can send run from 0 to 65535.
        /// </summary>
        bool ILabellingService.RegisterLabelAssociation(Address address, ushort labelId)
        {
            Log.TraceEvent(TraceEventType.Verbose, 0,
                $"Received instruction to register associated address: {address} with label id {labelId}.");
            return LabellingManager.Instance.TryRegisterLabelAssociation
            (LabellingSystemId.Host, new LabelAssociation(address, labelId));
        }

        /// <summary>
        /// Uses the same address and label pairing as registration, but goes through the manager's
        /// update path.
        /// </summary>
        bool ILabellingService.UpdateLabelAssociation(Address address, ushort labelId)
        {
            Log.TraceEvent(TraceEventType.Verbose, 0,
                $"Received instruction to update associated address: {address} with new label id {labelId}.");
            return LabellingManager.Instance.TryUpdateLabelAssociation
            (LabellingSystemId.Host, new LabelAssociation(address, labelId));
        }

        /// <summary>
        /// Removal needs only the address; no label id is supplied or checked.
        /// </summary>
        bool ILabellingService.DeregisterLabelAssociation(Address address)
        {
            Log.TraceEvent(TraceEventType.Verbose, 0,
                $"Received instruction to de-register associated address: {address}.");
            return LabellingManager.Instance.TryDeregisterLabelAssociation
            (LabellingSystemId.Host, address);
        }

        /// <summary>
        /// Exported through MEF as IDescribesService so the service is described with its contract.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class Descriptor
            : ServiceDescriptor<LabellingService, ILabellingService>
        {
        }
    }
}
