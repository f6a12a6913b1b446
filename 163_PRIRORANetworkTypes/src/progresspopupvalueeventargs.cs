namespace PRIRORA.NetworkTypes
{
    using System.Runtime.Serialization;

    using ProtoBuf;

    /// <summary>
    /// A specific value event args for values related to "ProgressPopupUnits"
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class ProgressPopupValueEventArgs : ValueEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressPopupValueEventArgs"/> class.
        /// Create an instance of "ProgressPopupValueEventArgs", the custom value for "ProgressPopupUnits".
        /// </summary>
        /// <param name="updateInProgress">Whether or not the update is in progress.</param>
        /// <param name="message">The message to display.</param>
        /// <param name="percentageProgress">The progress state of the job being displayed.</param>
        /// <param name="hasFailed">Whether the update process has failed.</param>
        public ProgressPopupValueEventArgs(bool updateInProgress, string message, int percentageProgress, bool? hasFailed = null)
        {
            // All four values are set here, but the public setters let them change after
            // construction.
            this.UpdateInProgress = updateInProgress;
            this.Message = message;
            this.PercentageProgress = percentageProgress;
            // Null means the outcome is not reported, as distinct from true or false.
            this.HasFailed = hasFailed;
        }

        /// <summary>
        /// Needed for serialzation for pre-client-server connection between network and communication.
        /// </summary>
        public ProgressPopupValueEventArgs() { }
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether or not the update process is currently in progress.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        public bool UpdateInProgress { get; set; }

        /// <summary>
        /// Gets or sets the message as a string.
        /// </summary>
        [ProtoMember(2)]
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the percentage progress as an integer.
        /// </summary>
        [ProtoMember(3)]
        [DataMember]
        public int PercentageProgress { get; set; }

        /// <summary>
        /// Gets or sets if the update process has failed.
        /// </summary>
        [ProtoMember(4)]
        [DataMember]
        public bool? HasFailed { get; set; }

    }
}
