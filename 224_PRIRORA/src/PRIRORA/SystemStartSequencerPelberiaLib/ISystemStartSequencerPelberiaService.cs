using System.Collections.Generic;
using System.ServiceModel;

using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.SystemStartSequencerPelberiaLib
{
    /// <summary>
    /// Contract of the SystemStartSequencerPelberia service: a peer start sequencer subscribes, then asks
    /// this machine's sequencer to exit, shut down or dump stacks, and reads its log files and identity.
    /// </summary>
    [ServiceContract(Namespace = "http://PRIRORA.SystemStartSequencerPelberiaService",
        CallbackContract = typeof(ISystemStartSequencerPelberiaCallback))]
    internal interface ISystemStartSequencerPelberiaService : IKeepAlive
    {
        /// <summary>
        /// Registers the caller's callback; returns the subscriber count, or -1 on failure.
        /// </summary>
        [OperationContract]
        int Subscribe(PelberiaRemoteIdentification identification);

        [OperationContract]
        PelberiaServerIdentification ServerInfo();

        [OperationContract]
        int Version();

        [OperationContract]
        void RequestStackDump();

        [OperationContract]
        void RequestExit(bool shutdown);

        [OperationContract]
        PelberiaRemoteNetworkGroupInfo RequestNetworkGroupInfo();

        [OperationContract]
        PelberiaRemoteMachineInfo RequestMachineInfo();

        /// <summary>
        /// Info about the next log file not named in ignoreFileList; null when there is none.
        /// </summary>
        [OperationContract]
        PelberiaRemoteLogFileInfo RequestNextLogInfo(IEnumerable<string> ignoreFileList);

        /// <summary>
        /// Up to sectionLength bytes of the log file from sectionStart; null when nothing can be read.
        /// </summary>
        [OperationContract]
        PelberiaRemoteLogFileSection RequestNextLogSection(string fileName, long sectionStart, int sectionLength);

        [OperationContract]
        void ReportSavedLog(string fileName);
    }
}
