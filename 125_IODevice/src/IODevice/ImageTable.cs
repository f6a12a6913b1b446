namespace PRIRORA.IODevice
{
    using PRIRORA.SolraLor.Connections;

    /// <summary>
    /// Represents a <see cref="IDataBus"/> inside a closed <see cref="IDataBus"/>.
    /// </summary>
    public interface ImageTable
    {
        /// <summary>
        /// Gets the index of the message transaction in the closed <see cref="ImageTable"/>.
        /// </summary>
        /// <value>
        /// The index of the message transaction in the protocol.
        /// </value>
        int GlobalIndex { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="ImageTable"/> has exited.
        /// </summary>
        /// <value>
        /// <c>true</c> if the <see cref="ImageTable"/> has exited; otherwise, <c>false</c>.
        /// </value>
        bool ExitMenuItem { get; set; }

        /// <summary>
        /// Builds the connections of this <see cref="ImageTable"/>.
        /// </summary>
        void BatchBuildDeployment();

        /// <summary>
        /// Performs basic initialization of this <see cref="ImageTable"/> 
        /// in the protocol..
        /// </summary>
        /// <param name="setup">The <see cref="ConnectionAttribute"/> that describes the how this <see cref="ImageTable"/> is setup and how it will behave.</param>
        void ListAssistant(ConnectionAttribute setup);
    }
}
