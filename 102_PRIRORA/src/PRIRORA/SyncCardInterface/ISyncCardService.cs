/*
 * Duplex WCF contract pair for the sync card link, where SessionMode.Required forces a session. A
 * caller opens it with SyncCardServiceVersion or Subscribe, then pushes card events one-way, each
 * tagged with a surface id. The service sends MIDI, GPO, frame-rate and timecode-source commands
 * back through ISyncCardServiceCallback. Both interfaces also inherit keep-alive contracts.
 */
using System.ServiceModel;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.SyncCardInterface
{
    [ServiceContract(Namespace = "http://PRIRORA.SyncCardService",
        SessionMode = SessionMode.Required,
        CallbackContract = typeof(ISyncCardServiceCallback))]
    public interface ISyncCardService : IDuplexKeepAlive
    {
        [OperationContract(IsInitiating = true)]
        int SyncCardServiceVersion();

        [OperationContract(IsInitiating = true)]
        void Subscribe(short surfaceId);

        /// <summary>
        /// With IsInitiating false, WCF rejects these calls until Subscribe or
        /// SyncCardServiceVersion has started the session, so Subscribe must come first.
        /// </summary>
        [OperationContract(IsOneWay = true, IsInitiating = false)]
        void RawMidiDataArrived(short surfaceId, RawMidiDataEventArgs rawMidiDataEventArgs);

        [OperationContract(IsOneWay = true, IsInitiating = false)]
        void GpiInputDataArrived(short surfaceId, GpiInputDataEventArgs gpiInputDataEventArgs);

        [OperationContract(IsOneWay = true, IsInitiating = false)]
        void TimecodeDataArrived(short surfaceId, TimecodeDataEventArgs timecodeDataEventArgs);

        [OperationContract(IsOneWay = true, IsInitiating = false)]
        void SyncCardDetected(short surfaceId);
    }

    /// <summary>
    /// Callback operations are request-reply rather than one-way, so the service waits for each
    /// bool result.
    /// </summary>
    [ServiceContract]
    public interface ISyncCardServiceCallback : IKeepAlive
    {
        [OperationContract]
        int SyncCardServiceCallbackVersion();

        [OperationContract]
        bool SendMidiMessage(MidiMessage midiMessage);

        [OperationContract]
        bool SendGpiOutputStates(GpioCollection gpiOuptutStates);

        [OperationContract]
        bool SendFrameRate(eFrameRate requestedFrameRate);

        [OperationContract]
        bool SendTimecodeSource(TimecodeSourceNames timecodeSource);
    }
}
