using System.Collections.Generic;
using System.ServiceModel;

namespace PRIRORA.SystemStartSequencerService
{
    /// <summary>
    /// Callback contract of the System Start Sequencer: the requests and news it sends to an
    /// application. Every operation is one-way, so the supervisor never waits on an application.
    /// </summary>
    public interface ISystemStartSequencerCallback
    {
        [OperationContract(IsOneWay = true)]
        void Reply(string appName);

        [OperationContract(IsOneWay = true)]
        void Close();

        [OperationContract(IsOneWay = true)]
        void PrintStacktraceToLogfile();

        [OperationContract(IsOneWay = true)]
        void BeginClose();

        [OperationContract(IsOneWay = true)]
        void ForceGarbageCollection();

        /// <summary>Start progress of the whole system, 0-100%.</summary>
        [OperationContract(IsOneWay = true)]
        void TotalStartupProgress(int progressPercent);

        [OperationContract(IsOneWay = true)]
        void InformLocalEndpoints(List<string> localEndpoints);

        /// <summary>Progress of each application.</summary>
        [OperationContract(IsOneWay = true)]
        void DetailedProgress(DetailedProgressEventArgs detailedProgressEventArgs);

        [OperationContract(IsOneWay = true)]
        void BringToFront();

        [OperationContract(IsOneWay = true)]
        void ResetWindowAttributes();
    }
}
