/*
 * Connects one IpMidiPort, used for sending, with at most one installed IMidiInterface, which
 * receives incoming MIDI. Outgoing MidiSequence messages are converted to bytes, batched, and
 * passed to the port's TxMsg, with delay messages splitting the batches. The receive-side methods
 * forward each message type to the matching Receive method of the installed interface. Installing
 * an interface also sets its MidiHandler back-reference and raises MidiInterfaceInstalledChanged.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IpMidi.Midi;
using PRIRORA.UtilsLib;

namespace PRIRORA.IpMidi;

public class MidiHandler
{
    private IMidiInterface?          _midiInterface;
    private readonly IpMidiPort      _ipMidiPort;
    /// <summary>
    /// Backing delegate for MidiInterfaceInstalledChanged; the MidiInterface setter raises it on
    /// every assignment, even when the value does not change.
    /// </summary>
    private          EventHandler?   _midiInterfaceInstalledChanged;

    public MidiHandler (IpMidiPort ipMidiPort)
    {
        _ipMidiPort = ipMidiPort;
    }

    private IpMidiPort IpMidiPort => _ipMidiPort;

    public event EventHandler MidiInterfaceInstalledChanged
    {
        add    => _midiInterfaceInstalledChanged += value;
        remove => _midiInterfaceInstalledChanged -= value;
    }

    private IMidiInterface? MidiInterface
    {
        get => _midiInterface;
        set
        {
            _midiInterface = value;
            _midiInterfaceInstalledChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public bool MidiInterfaceInstalled => _midiInterface is not null;

    /// <summary>
    /// The old interface's back-reference is cleared only if it still points here, so an interface
    /// since moved to another handler keeps that link. Passing null uninstalls the current
    /// interface and still raises the change event.
    /// </summary>
    public void InstallMidiInterface (IMidiInterface? midiInterface)
    {
        IMidiInterface? oldMidiInterface = MidiInterface;
        if (oldMidiInterface is not null)
        {
            if (oldMidiInterface.MidiHandler == this)
            {
                oldMidiInterface.MidiHandler = null;
            }
        }
        MidiInterface = midiInterface;
        if (midiInterface is not null)
        {
            midiInterface.MidiHandler = this;
        }
    }

    public void TxMsg (byte[] msg, int delayAfterSend = 0)
    {
        IpMidiPort.TxMsg (msg, delayAfterSend);
    }

    /// <summary>
    /// Message bytes accumulate until a PriroraTxDelay message with a non-zero duration, or the
    /// last message, then go out as one TxMsg with that delay. Example: [NoteOn, NoteOff, delay 20,
    /// Locate] sends both note messages' bytes with a 20 ms delay, then the locate bytes with none.
    /// An empty sequence sends nothing, and a leading delay message sends an empty array with its
    /// delay.
    /// </summary>
    public void TxMidiMsgs (MidiSequence midiSequence)
    {
        IReadOnlyList<MidiMessage> messages = midiSequence.MidiMessages;
        int count = messages.Count;
        const int approxMaxNumMidiBytes = 12;   // Avoids resizing; correct if tx'ing one mmc message (like locate).
        var bytes = new List<byte> (approxMaxNumMidiBytes);
        for (int i = 0; i < count; i++)
        {
            MidiMessage message = messages[i];
            var delayAfterBytesAreSent = 0;
            if (message.MessageId == MidiMsgId.PriroraTxDelay)
            {
                if (message is PriroraMidiTxDelayMessage txDelayMessage)
                {
                    delayAfterBytesAreSent = txDelayMessage.DelayDuration;
                }
                else
                {
                    // A delay id on the wrong message type adds no bytes and no delay, so unless
                    // it is the last message it does not split the batch.
                    PriroraAssert.Assert (false, $"MidiHandler.TxMidiMsgs got {nameof (MidiMsgId.PriroraTxDelay)} but message isn't an {nameof (PriroraMidiTxDelayMessage)}: {message.GetType ()}");
                }
            }
            else
            {
                byte[] msgBinary = message.ToBinary ();
                bytes.AddRange (msgBinary);
            }

            bool isFinalMessage = i == (count - 1);
            if (isFinalMessage || (delayAfterBytesAreSent != 0))
            {
                // ToArray makes a new array, so clearing the list afterwards does not change what
                // was passed on.
                TxMsg (bytes.ToArray (), delayAfterBytesAreSent);
                if (!isFinalMessage)
                {
                    bytes.Clear ();     // Should build then send again this new batch.
                }
            }
        }
    }

    /// <summary>
    /// This and each forwarder below do nothing when no interface is installed.
    /// </summary>
    public void NoteOff (int channel, int note, int velocity)
    {
        _midiInterface?.ReceiveNoteOff (channel, note, velocity);
    }

    public void NoteOn (int channel, int note, int velocity)
    {
        _midiInterface?.ReceiveNoteOn (channel, note, velocity);
    }

    public void AfterTouch (int channel, int note, int pressure)
    {
        _midiInterface?.ReceiveAfterTouch (channel, note, pressure);
    }

    public void Controller (int channel, int controller, int value)
    {
        _midiInterface?.ReceiveController (channel, controller, value);
    }

    public void ChannelPressure (int channel, int value)
    {
        _midiInterface?.ReceiveChannelPressure (channel, value);
    }

    public void PitchWheel (int channel, int controller, int value)
    {
        _midiInterface?.ReceivePitchWheel (channel, controller, value);
    }

    public void QuarterFrame (byte[] packet)
    {
        _midiInterface?.ReceiveQuarterFrame (packet);
    }

    public void Retransmit (byte[] data)
    {
        _midiInterface?.ReceiveRetransmit (data);
    }

    public void RealtimeSystemExclusive (byte[] packet)
    {
        _midiInterface?.ReceiveRealtimeSystemExclusive (packet);
    }

    public void PriroraSystemExclusive (byte[] packet)
    {
        _midiInterface?.ReceivePriroraSystemExclusive (packet);
    }

    public void DawSystemExclusive (byte[] packet)
    {
        _midiInterface?.ReceiveDawSystemExclusive (packet);
    }
}
