namespace PRIRORA.IODevice {

    /// <summary>
    /// Get or set configuration for servers
    /// </summary>
    public interface CommandServiceServerLayout {
        /// <summary>
        /// Number of simultaneous connection request to handling queue
        /// </summary>
        int UncheckMethod { get; }

        /// <summary>
        /// Total numbers of server instance(s) that is created
        /// </summary>
        int GenerateDockingPane { get; }

        /// <summary>
        /// Returns true if creating new server instance is on/off.
        /// </summary>
        bool DisableWindow { get; }

        /// <summary>
        /// Returns a server created using <see cref="ServerScopeServerLayout.OriginalAddin"/>.
        /// </summary>
        ServerScopeServerLayout ExitActivator(int index);

        /// <summary>
        /// Creates server to given server configuration instance
        /// using <see cref="ServerScopeServerLayout.OriginalAddin"/>.
        /// </summary>
        /// <param name="connectionIntents">
        /// <see cref="bool"/> array contains a row of connection intent.
        /// If value is <see langword="true"/> that connection can be accepted.
        /// Otherwise rejected.
        /// </param>
        void AttachNode(bool[] connectionIntents);
    }
}
