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

        /// <summary>
        /// Labels put on the physical I/O (a logical device's label is inherited by what it holds).
        /// </summary>
        PhysicalIO,
    }
}
