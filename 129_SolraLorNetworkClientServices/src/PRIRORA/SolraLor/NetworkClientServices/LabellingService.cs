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
    /// <summary>
    /// Provides remote access to manage label associations on the drive service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class LabellingService : KeepAliveService, ILabellingService
    {
        #region Constants

        /// <summary>
        /// Reported to clients by the version method, so a change to the contract should bump it.
        /// </summary>
        public const int Version = 1;

        #endregion

        #region Private Properties

        /// <summary>
        /// Tracesource for this service.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(
            nameof(LabellingService),
            SourceLevels.Verbose);

        #endregion

        /// <inheritdoc />
        int ILabellingService.LabellingServiceVersion()
            => Version;

        /// <inheritdoc />
        bool ILabellingService.RegisterLabelAssociation(Address address, ushort labelId)
        {
            Tracer.TraceEvent(
                TraceEventType.Verbose,
                0,
                string.Format("Received instruction to register associated address: {0} with label id {1}.", address, labelId));

            // Registration and update both build a fresh association and always target the
            // Domain labelling system.
            var association = new LabelAssociation(address, labelId);

            // The manager's try result is returned as is; this service adds no failure trace of
            // its own.
            return LabellingManager.Instance.TryRegisterLabelAssociation(LabellingSystemId.Domain, association);
        }

        /// <inheritdoc />
        bool ILabellingService.UpdateLabelAssociation(Address address, ushort labelId)
        {
            Tracer.TraceEvent(
                TraceEventType.Verbose,
                0,
                string.Format("Received instruction to update associated address: {0} with new label id {1}.", address, labelId));

            var association = new LabelAssociation(address, labelId);

            return LabellingManager.Instance.TryUpdateLabelAssociation(LabellingSystemId.Domain, association);
        }

        /// <inheritdoc />
        bool ILabellingService.DeregisterLabelAssociation(Address address)
        {
            Tracer.TraceEvent(
                TraceEventType.Verbose,
                0,
                string.Format("Received instruction to de-register associated address: {0}.", address));

            // Uses the same Domain system as logical deletion, so deleting a logical also clears
            // a link made here.
            return LabellingManager.Instance.TryDeregisterLabelAssociation(LabellingSystemId.Domain, address);
        }

        #region Inner Class

        /// <summary>
        /// Provides a set of information about the <see cref="LabellingService" />.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<LabellingService, ILabellingService>
        {
        }
        #endregion
    }
}
