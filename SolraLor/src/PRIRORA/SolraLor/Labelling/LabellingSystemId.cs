namespace PRIRORA.SolraLor.Labelling
{
    /// <summary>
    /// The labelling systems of the network.
    /// </summary>
    public enum LabellingSystemId
    {
        /// <summary>
        /// Labels put on domains through the labelling service.
        /// </summary>
        Domain,
    }
}
