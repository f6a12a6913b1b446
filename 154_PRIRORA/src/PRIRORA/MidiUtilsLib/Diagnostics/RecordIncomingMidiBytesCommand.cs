/*
 * Provides a console command that starts, ends or prints per-port recording of incoming MIDI
 * bytes. Recorders live in a static dictionary keyed by port number, shared by all instances and
 * guarded by locking the dictionary itself. The static AddBytes feeds a port's recorder when one
 * exists. Starting replaces any recorder for the port with a fresh 100-byte one, so earlier bytes
 * are lost. Ending stores null, which AddBytes and printing treat the same as never started.
 */
namespace PRIRORA.MidiUtilsLib.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using PRIRORA.CmdInterp;
    using NetworkTypes;

    public sealed class RecordIncomingMidiBytesCommand
    {
        const string argPortNumber = "PortNumber";
        const string argStartRecording = "StartRecording";
        const string argDisableRecording = "EndRecordingAndClear";
        const string argPrintBytes = "Print";

        static readonly Dictionary<int, MidiByteRecorder> byteRecorders = new Dictionary<int, MidiByteRecorder>();

        public RecordIncomingMidiBytesCommand()
        {
        }

        public Cmd Cmd =>
            new("ByteRecorder", 
                "Print out the latest bytes received by the UDP port",
                OnRecordIncomingMidiBytes,
                new MandatoryArgument(argPortNumber, "The MIDI port number."),
                new SwitchArgument('s', argStartRecording, "Start recording incoming bytes."),
                new SwitchArgument('e', argDisableRecording, "End recording and clear cached data"),
                new SwitchArgument('p', argPrintBytes, "Print the recorded bytes.")
            );

        public static void AddBytes(int portNumber, byte[] bytes)
        {
            if (bytes == null)
            {
                Console.WriteLine("Invalid byte data.");
                return;
            }
            // Ports never started, or since ended, give a null recorder, and the bytes are
            // discarded.
            GetMidiByteRecorder(portNumber)?.AddBytes(bytes);
        }

        void OnRecordIncomingMidiBytes(UserArgumentValues arguments)
        {
            var success = arguments.GetInt32ValueForArgument(argPortNumber, out var portNumber);

            // Rejects a missing or non-integer value and any port that AssignerRegularityHelper
            // rejects for MidiPort.
            if (!success || !AssignerRegularityHelper.IsRegularValid(AssignerRegularity.MidiPort, portNumber))
            {
                Console.WriteLine("Invalid port number.");
                return;
            }

            // Switches are checked in the order start, end, print, and only the first present one
            // takes effect.
            if (arguments.ArgumentIsPresent(argStartRecording))
            {
                Console.WriteLine("Started caching bytes from interface.");
                lock (byteRecorders)
                    byteRecorders[portNumber] = new MidiByteRecorder(100);
            }
            else if (arguments.ArgumentIsPresent(argDisableRecording))
            {
                Console.WriteLine("Stopped caching bytes from interface.");
                lock (byteRecorders)
                    byteRecorders[portNumber] = null;
            }

            else if (arguments.ArgumentIsPresent(argPrintBytes))
            {
                var rec = GetMidiByteRecorder(portNumber);

                if (rec == null)
                {
                    Console.WriteLine("No bytes have been recorded for port {0}", portNumber);
                    return;

                }

                Console.WriteLine("Printing cached bytes from interface:");
                // Prints each byte on its own line as two uppercase hex digits, oldest first.
                foreach (var b in rec.GetData())
                    Console.WriteLine(b.ToString("X2", CultureInfo.InvariantCulture));
            }
            else
            {
                Console.WriteLine("Provide a switch argument.");
            }
        }

        static MidiByteRecorder GetMidiByteRecorder(int portNumber)
        {
            lock (byteRecorders)
                return byteRecorders.TryGetValue(portNumber, out var value) ? value : null;
        }
    }

}
