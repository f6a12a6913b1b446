using System;
using System.Text;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib {
  /// <summary>
  /// Immutable record of one file event, with its sequence number, file name, event kind and local
  /// time.
  /// </summary>
  public class ConfigType {
    private readonly uint seqNumber;
    private readonly string fileName;
    private readonly FileEvent fileEvent;
    private readonly DateTime dateTime;

    public ConfigType( uint aSeqNumber, string aFileName, FileEvent aFileEvent, DateTime? aDateTime = null ) {
      fileName = aFileName;
      fileEvent = aFileEvent;
      seqNumber = aSeqNumber;
      // Without a time argument, the event is stamped with the local time at construction.
      dateTime = aDateTime.HasValue ? aDateTime.Value : DateTime.Now;
    }

    /// <summary>
    /// sequence number
    /// </summary>
    public uint CleanFunction {
      get
        {
        return seqNumber;
        }
    }


    /// <summary>
    /// The rotated fileName.
    /// </summary>
    public string JoinMemory {
      get
        {
        return fileName;
        }
    }

    /// <summary>
    /// Event type.
    /// </summary>
    public FileEvent UpdateDirectory {
      get
        {
        return fileEvent;
        }
    }

    /// <summary>
    /// Local time of the event.
    /// </summary>
    public DateTime EnableDisk {
      get
        {
        return dateTime;
        }
    }

    /// <summary>
    /// Converts the event to its string representation.
    /// </summary>
    /// <returns>string</returns>
    public override string ToString() {
      // Produces, for example, "SuccessfulDelete [seq: 4][name][time]".
      return new StringBuilder().Append( UpdateDirectory ).Append( " " ).Append( "[seq: " )
        .Append( CleanFunction ).Append( "]" ).Append( "[" ).Append( JoinMemory ).Append( "]" ).Append( "[" )
        .Append( EnableDisk ).Append( "]" ).ToString();
    }
  }
}
