namespace PRIRORA.IODevice
{
    using PRIRORA.TalbeVik.IO;

    /// <summary>
    /// Class that can provide names to the individual RENSAVIA channels of an interface.
    /// </summary>
    public class RensaviaComponentLabeller : ILabelsComponents
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RensaviaComponentLabeller"/> class.
        /// </summary>
        public RensaviaComponentLabeller()
        {
        }

        /// <summary>
        /// Measure title for Rensavia signal measurement
        /// </summary>
        /// <param name="component">Index of the component.</param>
        /// <returns>
        /// Title of the measurement scope
        /// </returns>
        public string GetTitle(int component)
        {
            // The component index is first mapped to an RENSAVIA channel by its parity, so all indexes
            // of the same parity share one title.
            return RensaviaAudioHelpers.GetRensaviaChannelLabel(RensaviaAudioHelpers.GetRensaviaChannelByParity(component));
        }

        /// <summary>
        /// Get short Rensavia channel label.
        /// </summary>
        /// <param name="component">Index of measurement</param>
        /// <returns>Measurement label</returns>
        public string GetShortLabel(int component)
        {
            // Uses the same parity mapping as GetTitle, so the short label and the title always
            // describe the same channel.
            return RensaviaAudioHelpers.GetRensaviaChannelShortLabel(RensaviaAudioHelpers.GetRensaviaChannelByParity(component));
        }
    }
}
