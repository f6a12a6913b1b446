namespace PRIRORA.IODevice
{
    using PRIRORA.SolraLor.Connections;

    /// <summary>
    /// Represents a service for allocating <see cref="Terminal"/>'s.
    /// </summary>
    public interface ImageFactory
    {
        /// <summary>
        /// Creates a new <see cref="StationaryTerminal"/> for the closed <see cref="ImageTable"/>.
        /// </summary>
        /// <param name="totalNumberOfChannels">The planned number of channels in the terminal.</param>
        /// <returns>Returns a newly created <see cref="StationaryTerminal"/>.</returns>
        Terminal DeployCommand(int totalNumberOfChannels);

        /// <summary>
        /// Creates a new <see cref="RandomTerminal"/> for the closed <see cref="ImageTable"/>.
        /// </summary>
        /// <param name="expectedNumberOfChannels">The expected number of channels.</param>
        /// <returns>Returns a newly created <see cref="RandomTerminal"/>.</returns>
        Terminal AttachFile(int expectedNumberOfChannels);
    }
}
