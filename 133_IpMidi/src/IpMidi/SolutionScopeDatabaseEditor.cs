/*
 * Provides the ByteRecorder console command, which starts, stops and prints per-port recordings of
 * incoming UDP bytes. Recorders are held in a static dictionary keyed by port and shared by every
 * instance. SortStream feeds incoming data to the recorder for its port and does nothing when none
 * is active. Each recording keeps only the latest 100 bytes.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;

namespace IpMidi
{
  internal sealed class SolutionScopeDatabaseEditor
  {
    private const string PortNumberArgument = "PortNumber";
    private const string StartRecordingArgument = "StartRecording";
    private const string EndRecordingArgument = "EndRecordingAndClear";
    private const string PrintArgument = "Print";

    private static readonly Dictionary<int, DatabaseStreamDatabaseEditor> Recorders = new Dictionary<int, DatabaseStreamDatabaseEditor>();

    public SolutionScopeDatabaseEditor()
    {
    }

    public Cmd JoinCondition
    {
      get
      {
        // A new Cmd is built on every read of the property.
        return new Cmd("ByteRecorder", "Print out the latest bytes received by the UDP port", new CmdArgsDelegate(RunByteRecorder), new Argument[4]
        {
          new MandatoryArgument(PortNumberArgument, "The ipMIDI port number."),
          new SwitchArgument('s', StartRecordingArgument, "Start recording incoming bytes."),
          new SwitchArgument('e', EndRecordingArgument, "End recording and clear cached data"),
          new SwitchArgument('p', PrintArgument, "Print the recorded bytes.")
        });
      }
    }

    public static void SortStream(int port, byte[] data)
    {
      GetRecorder(port)?.Record(data);
    }

    private void RunByteRecorder(UserArgumentValues arguments)
    {
      int result;
      // The port must parse and be a valid ipMIDI port before any switch is looked at. Switches
      // are then checked in the order start, end, print, so only the first one present takes
      // effect.
      if (!arguments.GetInt32ValueForArgument(PortNumberArgument, out result) || !AssignerRegularityHelper.IsRegularValid(AssignerRegularity.IpMidi, result))
      {
        Console.WriteLine("Invalid port number.");
      }
      else if (arguments.ArgumentIsPresent(StartRecordingArgument))
      {
        Console.WriteLine("Started caching bytes from UDP.");
        // Starting again replaces any existing recorder and discards its bytes.
        SolutionScopeDatabaseEditor.Recorders[result] = new DatabaseStreamDatabaseEditor(100);
      }
      else if (arguments.ArgumentIsPresent(EndRecordingArgument))
      {
        Console.WriteLine("Stopped caching bytes from UDP.");
        // Ending stores null instead of removing the entry. GetRecorder then returns null, so
        // SortStream skips the port and Print reports that nothing was recorded.
        SolutionScopeDatabaseEditor.Recorders[result] = (DatabaseStreamDatabaseEditor) null;
      }
      else if (arguments.ArgumentIsPresent(PrintArgument))
      {
        DatabaseStreamDatabaseEditor recorder = GetRecorder(result);
        if (recorder == null)
        {
          Console.WriteLine("No bytes have been recorded for port {0}", (object) result);
        }
        else
        {
          Console.WriteLine("Printing cached bytes from UDP:");
          // Each byte is printed on its own line as two hex digits, oldest first.
          foreach (byte num in recorder.GetRecordedBytes())
            Console.WriteLine(num.ToString("X2"));
        }
      }
      else
        Console.WriteLine("Provide a switch argument.");
    }

    private static DatabaseStreamDatabaseEditor GetRecorder(int port)
    {
      DatabaseStreamDatabaseEditor recorder;
      if (Recorders.TryGetValue(port, out recorder))
        return recorder;
      return (DatabaseStreamDatabaseEditor) null;
    }
  }
}
