/*
 * Lets remote clients create, change and remove the link between an address and a numeric label
 * id. Each operation logs the request and forwards it to the shared LabellingManager, always under
 * the CivilianCommandTree labelling system. It returns the manager's success flag unchanged. The
 * service keeps no state of its own between calls.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Labelling;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;


namespace PRIRORA.SolraLor.NetworkClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class LabellingService : KeepAliveService, ILabellingService
    {
        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<LabellingService, ILabellingService> { }
        #region Constants
        /// <summary>
        /// Kept equal to the literal returned by LabellingServiceVersion; the two are not linked.
        /// </summary>
        public const int Version = 1;
        #endregion

        #region Private Members
        /// <summary>
        /// The source level is Verbose so that the Verbose request messages below pass this
        /// source's filter; the sibling services use Information.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("LabellingService", SourceLevels.Verbose);
        #endregion

        #region ILabellingService Members.
        int ILabellingService.LabellingServiceVersion()
        {
            return 1;
        }
        bool ILabellingService.RegisterLabelAssociation(Address address, ushort labelId)
        {
            Log.TraceEvent(TraceEventType.Verbose, 0, $"Received instruction to register associated address: {address} with label id {labelId}.");
            // Registration and update are separate manager calls, so the client must pick the one
            // that matches whether an association already exists.
            return LabellingManager.Instance.TryRegisterLabelAssociation(LabellingSystemId.CivilianCommandTree, new LabelAssociation(address, labelId));
        }
        bool ILabellingService.UpdateLabelAssociation(Address address, ushort labelId)
        {
            Log.TraceEvent(TraceEventType.Verbose, 0, $"Received instruction to update associated address: {address} with new label id {labelId}.");
            return LabellingManager.Instance.TryUpdateLabelAssociation(LabellingSystemId.CivilianCommandTree, new LabelAssociation(address, labelId));
        }
        bool ILabellingService.DeregisterLabelAssociation(Address address)
        {
            Log.TraceEvent(TraceEventType.Verbose, 0, $"Received instruction to de-register associated address: {address}.");
            // Removal is keyed by address alone; no label id is needed.
            return LabellingManager.Instance.TryDeregisterLabelAssociation(LabellingSystemId.CivilianCommandTree, address);
        }
        #endregion
    }
}
