using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Provide IO parameter and driver behaviour for a DanteStageBox.
    /// </summary>
    [SuppressMessage(
        "Microsoft.Maintainability",
        "CA1506:AvoidExcessiveClassCoupling")]
    [SuppressMessage(
        "CodeQuality", 
        "IDE0079:Remove unnecessary suppression", 
        Justification = "Reported as an unnecessary suppression but it is necessary (see CA1506 above).")]
    internal sealed class GpiOutput : DanteDeviceIO, IOwnable, ISnapshottable<GpiOutputParameterId>
    {
        #region Constants and Fields

        /// <summary>
        /// Returned by GetRenraTroDeviceParametersBuilder; nothing in this class assigns it.
        /// </summary>
        private IBuildsRenraTroDeviceParameters m_ionInfoList;

        /// <summary>
        /// May be null; the OwnershipContext getter and Dispose guard against that with ?.
        /// </summary>
        private LocalOwnershipEnforcer m_localOwnershipEnforcer;
        // Defines the parameter collection so we can determine which parameters of this object instance should be part of a snapshot and which should be ignored or applied in a certain order
        private EnumeratedParametersCollection<GpiOutputParameterId> m_parameters;

        #endregion

        #region  Private static fields

        /// <summary>
        /// Shared by every GPI output instance.
        /// </summary>
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("DanteStageBox.Driver.GpiOutput");

        #endregion

        #region  Private constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GpiOutput"/> class.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="index">The index.</param>
        public GpiOutput([NotNull] Slot slot, int index)
            : base(
                new GpiChannelDomainsBuilder(
                    slot,
                    index,
                    PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Static))
        {
        }

        #endregion

        #region CommonIODevice overrides

        /// <summary>
        /// Gets the common parameter name prefix.
        /// </summary>
        [NotNull]
        protected override string ParameterNamePrefix => "DanteStageBox.GpioOutput.";

        /// <summary>
        /// Gets the ownership context.
        /// </summary>
        /// <value>The ownership context.</value>
        IOwnershipContext IOwnable.OwnershipContext
        {
            // Returns null while no enforcer is assigned.
            get { return m_localOwnershipEnforcer?.OwnershipContext; }
        }

        /// <summary>
        /// Gets the builder for all the user settable parameters of the network object.
        /// </summary>
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return m_ionInfoList;
        }

        /// <summary>
        /// Explicit interface property to all the user settable parameters of the network object.
        /// </summary>
        EnumeratedParametersCollection<GpiOutputParameterId> ISnapshottable<GpiOutputParameterId>.SnapshotParameters
        {
            // This collection decides which parameters are snapshotted and in what order they are
            // applied.
            get { return m_parameters; }
        }

        /// <summary>
        /// Take a snapshot of the network object. This contains all the user settable parameters of the network object.
        /// </summary>
        /// <returns></returns>
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            // The helper reads SnapshotParameters, so the snapshot depends on m_parameters.
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot<GpiOutputParameterId>(this);
        }

        /// <summary>
        /// Explicit interface to boolean value so we know when the generated snapshotting code has run so we can access it.
        /// </summary>
        /// <param name="snapshot"></param>
        /// <returns></returns>
        bool ISnapshottable.ApplySnapshot([NotNull] Snapshot snapshot)
        {
            // The return value reports whether the snapshot was applied.
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot<GpiOutputParameterId>(this, snapshot);
        }

        /// <summary>
        /// Gets the name of the trace source.
        /// </summary>
        [NotNull]
        public override SeverityTraceSource Trace => s_trace;

        /// <summary>
        /// Gets the ownership domain id.
        /// </summary>
        /// <value>The ownership domain id.</value>
        [CanBeNull]
        public override DomainId? OwnershipDomainId => DomainId.Mic;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose( bool disposing )
        {
            // The finally block makes base.Dispose run even if disposing the enforcer throws.
            try
            {
                if ( disposing )
                {
                    // Disposed only when set, like OwnershipContext.
                    m_localOwnershipEnforcer?.Dispose();
                }
            }
            finally
            {
                // Call Dispose on your base class.
                base.Dispose( disposing );
            }
        }

        #endregion
    }
}
