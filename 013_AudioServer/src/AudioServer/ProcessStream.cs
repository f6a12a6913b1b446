using PRIRORA.AssignerLib;

namespace AudioServer
{

    internal interface ProcessStream
    {
        /// <summary>
        /// The type of this ProcessStream.
        /// </summary>
        PRIRORA.NetworkTypes.FftOverlayControllerType Type { get; }

        PathStream SelectIntercancellingFunction { get; }

        /// <summary>
        /// Both values are returned through out parameters.
        /// </summary>
        void ExtractDatabase(out int stepValue, out int priorityLevel);

        float CleanControl();

        /// <summary>
        /// Unique id to use when booking storage.
        /// </summary>
        int Id { get; set; }

        #region event handlers
        event System.EventHandler addressInitialized;
        event System.EventHandler<PRIRORA.NetworkTypes.RealValueEventArgs> keywordsList;
        #endregion
    }
}
