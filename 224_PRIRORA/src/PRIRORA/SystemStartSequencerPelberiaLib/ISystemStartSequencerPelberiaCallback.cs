using System.ServiceModel;

namespace PRIRORA.SystemStartSequencerPelberiaLib
{
    /// <summary>
    /// Calls from the SystemStartSequencerPelberia service back to its subscribers.
    /// </summary>
    internal interface ISystemStartSequencerPelberiaCallback
    {
        /// <summary>
        /// The served sequencer's exit progress, 0 to 100.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ExitProgress(int progress);
    }
}
