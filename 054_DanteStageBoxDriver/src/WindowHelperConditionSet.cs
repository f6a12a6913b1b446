namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Class MicInput.
    /// </summary>
    internal abstract partial class WindowHelperConditionSet<TParameterId> : AudioInputChannel<TParameterId>, ITransmittedChannel where TParameterId : struct
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowHelperConditionSet{TParameterId}"/> class.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="channel">The channel.</param>
        protected WindowHelperConditionSet(Slot slot, int channel)
            : this(slot, channel, false)
        { 
        }

        /// <summary>
        /// Gets the ownership domain id.
        /// </summary>
        /// <value>The ownership domain id.</value>
        public sealed override DomainId? OwnershipDomainId
        {
            // The getter reads no instance state, yet it overrides a virtual member, so it cannot
            // be made static.
            [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "False positive.")]
            get
            {
                // Sealed, so every derived input reports the mic input ownership domain and none
                // can pick another.
                return DomainId.MicInput;
            }
        }
    }
}
