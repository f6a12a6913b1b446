using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;

namespace PRIRORA.SyncCardClient
{
    /// <summary>
    /// Receives server-to-client calls on the duplex channel and passes them on to the card; every
    /// method reports failure with its return value instead of throwing back over WCF.
    /// </summary>
    public class SyncCardServiceCallbackHandler : KeepAliveService, ISyncCardServiceCallback
    {
       // Current version of the service
        const int c_ServiceVersion = 1;

        // The SyncCard
        private readonly ISyncCard m_SyncCard;

        // Members to keep track of what the server has sent.
        // Serves as a record for observing the communications between AS and NS
        // through introspection, since code below does nothing much with this data.
        private MidiMessage m_LastRawMidiDataReceived;
        /// <summary>
        /// Nullable fields so Show can tell "nothing received" apart from a real value, including a
        /// default enum value.
        /// </summary>
        private GpioCollection m_LastGpiOutputStatesReceived;
        private eFrameRate? m_LastFrameRateReceived;
        private TimecodeSourceNames? m_LastTimecodeSourceReceived;

        // Constructor. Keep a reference to the implementation of ISyncCard so we can call
        // it later
        public SyncCardServiceCallbackHandler(ISyncCard syncCard)
        {
            m_SyncCard = syncCard;
        }

        private static readonly SeverityTraceSource TraceSource =
                new SeverityTraceSource("SyncCardServiceCallbackHandler", SourceLevels.Warning);

        /// <summary>
        /// Tell the AS the service version.
        /// <para>
        /// Make this call to explicitly let the AS know the version of the service we are implementing.
        /// This exposes the guts of the NS communications mechanism, which is a compromise to allow
        /// backwards compatibility between versions (the AS can behave differently depending on the answer
        /// returned here).
        /// </para>
        /// </summary>
        /// <returns>The version of the service we are implementing (as an integer)</returns>
        public int SyncCardServiceCallbackVersion()
        {
            try
            {
                // The try/finally gives each server callback a debug thread name for its duration
                // and clears it on every exit path.
                ThreadManager.AddAndSetDebugName("SyncCardServiceCallbackHandler.SyncCardServiceCallbackVersion");
                // The server may change its behaviour depending on this number, so change it only
                // together with the server side.
                return c_ServiceVersion;
            }
            catch (Exception x)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    $"SyncCardServiceCallbackVersion: Encountered exception: {x}");
                // Zero means the version could not be given; it is never a real version.
                return 0; // failed to answer
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }


        /// <summary>
        /// Send a MIDI message any SyncCard
        /// </summary>
        /// <param name="midiMessage">MIDI message to send</param>
        /// <returns></returns>
        public bool SendMidiMessage(MidiMessage midiMessage)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SyncCardServiceCallbackHandler.SendMidiMessage");

                // For debugging
                m_LastRawMidiDataReceived = midiMessage;

                // Pass data to SyncCard
                if (!m_SyncCard.SendMidiMessage(midiMessage))
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, 0,
                        "SendMidiMessage: Failed to send MIDI message.");
                    return false;
                }
                return true;
            }
            catch (Exception x)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    $"SendMidiMessage: Encountered exception: {x}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            // Reached only after an exception, since both paths in the try return.
            return false;
        }

        /// <summary>
        /// Send the GPI Output states to the hardware
        /// </summary>
        /// <param name="gpiOuptutStates">states of the GPI Outputs</param>
        /// <returns></returns>
        public bool SendGpiOutputStates(GpioCollection gpiOuptutStates)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SyncCardServiceCallbackHandler.SendGpiOutputStates");

                // For debugging
                m_LastGpiOutputStatesReceived = gpiOuptutStates;

                // The collection is passed on as received; this method does no checking of its
                // content.
                if (!m_SyncCard.SendGpiOutputStates(gpiOuptutStates))
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, 0,
                        "SendGpiOutputStates: Failed to send GPI Output states.");
                    return false;
                }
                return true;

            }
            catch (Exception x)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    $"SendGpiOutputStates: Encountered exception: {x}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return false;
        }

        /// <summary>
        /// Send the specified frame rate to the hardware for generation
        /// </summary>
        /// <param name="requestedFrameRate">the frame rate requested</param>
        /// <returns> True if set; else false</returns>
        public bool SendFrameRate(eFrameRate requestedFrameRate)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SyncCardServiceCallbackHandler.SendFrameRate");

                // For debugging
                m_LastFrameRateReceived = requestedFrameRate;

                if (!m_SyncCard.SendFrameRate(requestedFrameRate))
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, 0,
                        "SendFrameRate: Failed to send frame rate.");
                    return false;
                }
                return true;
            }
            catch (Exception x)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    $"SendFrameRate: Encountered exception: {x}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return false;
        }

        /// <summary>
        /// Send the specified source to the hardware
        /// </summary>
        /// <param name="timecodeSource"> the source to use</param>
        /// <returns></returns>
        public bool SendTimecodeSource(TimecodeSourceNames timecodeSource)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SyncCardServiceCallbackHandler.SendTimecodeSource");

                //validate the timecodeSource passed in
                if (!TimecodeSourceNamesHelper.ValidSourceToSet(timecodeSource, SyncCardConstants.SupportedSourceNames))
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                    $"SendTimecodeSource: Invalid source to set [{timecodeSource}]");

                    return false;
                }

                // For debugging
                m_LastTimecodeSourceReceived = timecodeSource;

                if (!m_SyncCard.SendTimecodeSource(timecodeSource))
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, 0,
                        "SendTimecodeSource: Failed to send timecode source.");
                    return false;
                }
                return true;
            }
            catch (Exception x)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    $"SendTimecodeSource: Encountered exception: {x}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return false;
        }

        /// <summary>
        /// Show internal state
        /// </summary>
        /// <param name="preamble">Start of each display line</param>
        public void Show(string preamble)
        {
            // These fields are written on WCF callback threads without locking, so the output may
            // lag a call still in progress.
            Console.WriteLine(preamble + "Last MIDI message received from server: " + (m_LastRawMidiDataReceived?.ToString() ?? "Nothing recevied"));
            Console.WriteLine(preamble + "Last GPI Output states received from server: " + (m_LastGpiOutputStatesReceived?.ToString() ?? "Nothing received"));
            Console.WriteLine(preamble + "Last frame rate received from server: " + (m_LastFrameRateReceived?.ToString() ?? "Nothing received"));
            Console.WriteLine(preamble + "Last timecode source received from the server: " + (m_LastTimecodeSourceReceived?.ToString() ?? "Nothing received"));
        }
    }
}
