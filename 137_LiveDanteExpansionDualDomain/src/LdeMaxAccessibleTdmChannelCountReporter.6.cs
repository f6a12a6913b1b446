namespace LiveDanteExpansion.DualDomain
{
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.DanteBulkIO;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Instance of <see cref="MaxAccessibleTdmChannelCountReporter"/>.
    /// </summary>
    internal sealed class LdeMaxAccessibleTdmChannelCountReporter : MaxAccessibleTdmChannelCountReporter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LdeMaxAccessibleTdmChannelCountReporter"/> class.
        /// </summary>
        internal LdeMaxAccessibleTdmChannelCountReporter()
            : base(0, DanteExpansionMadiResourcesBuilder.Instance())
            => this.RefreshMaximumAccessibleTdmChannels();

        /// <summary>
        /// The channel limit follows the limiting sample rate, so a different rate gives a
        /// different MADI channel count. The base starts from zero until this runs.
        /// </summary>
        protected override void RefreshMaximumAccessibleTdmChannels() => this.MaximumAccessibleTdmChannels = this.GetLimitingSampleRate().MadiConnectionChannelCount();
    }
}
