using System.Collections.Generic;
using System.ServiceModel;

namespace PRIRORA.SystemStartSequencerService
{
    /// <summary>
    /// Service contract of the System Start Sequencer: the supervisor that starts, watches and closes
    /// the applications of the system. An application talks to it through this contract and receives
    /// its requests through <see cref="ISystemStartSequencerCallback"/>, so a duplex binding is needed.
    /// Every operation is one-way: an application never waits on the supervisor.
    /// </summary>
    [ServiceContract(Namespace = "http://software.example/PRIRORA/SystemStartSequencerService",
        CallbackContract = typeof(ISystemStartSequencerCallback))]
    public interface ISystemStartSequencer
    {
        /// <summary>The application with the given id is alive.</summary>
        [OperationContract(IsOneWay = true)]
        void Ping(string appId, bool is64BitProcess);

        /// <summary>The user interface of the application with the given id responds.</summary>
        [OperationContract(IsOneWay = true)]
        void PingGui(string appId);

        /// <summary>Start progress of an application, 0-100%.</summary>
        [OperationContract(IsOneWay = true)]
        void StartProgress(string appId, bool is64BitProcess, int percent);

        /// <summary>Close progress of an application, 0-100%.</summary>
        [OperationContract(IsOneWay = true)]
        void CloseProgress(string appId, bool is64BitProcess, int percent);

        /// <summary>An application reports an error.</summary>
        [OperationContract(IsOneWay = true)]
        void FlagError(string appId, string ex);

        /// <summary>The endpoint where an application offers its local information.</summary>
        [OperationContract(IsOneWay = true)]
        void InformLocalInformationEndpoint(string appId, string localInformationEndpoint);

        /// <summary>Asks for the local endpoints; they come back through InformLocalEndpoints.</summary>
        [OperationContract(IsOneWay = true)]
        void RequestLocalEndpoints(string appId);

        [OperationContract(IsOneWay = true)]
        void AddConnectedRemoteClient(string ipAddress, int slot);

        [OperationContract(IsOneWay = true)]
        void RemoveConnectedRemoteClient(string ipAddress);

        /// <summary>Every application prints its stack trace to its log file.</summary>
        [OperationContract(IsOneWay = true)]
        void RequestCompleteStackDump();

        [OperationContract(IsOneWay = true)]
        void RequestRestart(string appId, string reason);

        [OperationContract(IsOneWay = true)]
        void RequestGcDump(string appId);

        [OperationContract(IsOneWay = true)]
        void RequestFullMemoryDump(string appId);

        [OperationContract(IsOneWay = true)]
        void ResetWindowAttributes(string requestingAppId, string targetedAppId);

        [OperationContract(IsOneWay = true)]
        void StartApp(string requestingAppId, string appIdToStart, List<CommandLineArgAndActionPair> launchArgs);

        [OperationContract(IsOneWay = true)]
        void StopApp(string requestingAppId, string appIdToStop);

        [OperationContract(IsOneWay = true)]
        void BringAppToFront(string requestingAppId, string appIdToBringToFront);

        [OperationContract(IsOneWay = true)]
        void ModifyAppCommandLineArg(string requestingAppId, string appId, string commandLineArg,
                                     CommandLineArgAction commandLineArgAction);

        /// <summary>Whether the application is in the middle of a stack dump.</summary>
        [OperationContract(IsOneWay = true)]
        void InformStackDumping(string appId, bool isStackDumping);

        [OperationContract(IsOneWay = true)]
        void RequestExit(bool isRemote);

        [OperationContract(IsOneWay = true)]
        void RequestExitAndShutdown(bool isRemote);
    }
}
