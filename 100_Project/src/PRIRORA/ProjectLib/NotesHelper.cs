/*
 * Stores and retrieves free-text user notes for a zip archive. They go in a serialised
 * ArchiveNotes object in a "Notes.xml" entry inside the archive or, when that entry is absent, in
 * the archive's zip comment. Setter and getter make the same existence check, so an archive keeps
 * whichever storage it already has. The same ArchiveNotes wrapper is also written to and read from
 * standalone XML files, with failures traced and swallowed. Setting notes on an archive raises
 * UserNotesChanged after the write.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;


namespace PRIRORA.ProjectLib
{
  public class NotesHelper
  {
    public class UserNotesChangedEventArgs : EventArgs
    {
      public string ZipFilePath { get; set; }
      public string Notes { get; set; }
    }

    private readonly SeverityTraceSource mTrace = new SeverityTraceSource( "NotesHelper", SourceLevels.Warning );

    public event EventHandler<UserNotesChangedEventArgs> UserNotesChanged;

    public NotesHelper()
    {
    }

    /// <summary>
    /// Serialisation or entry-write failures are traced and rethrown, so UserNotesChanged is not
    /// raised for them; the zip-comment branch has no catch of its own.
    /// </summary>
    public void SetNotesOnArchive(string zipFilePath, string newNotes)
    {
      if (FileSystemFuncs.ZipEntryExists(zipFilePath, "Notes.xml"))
      {
        try
        {
          var newNotesObject = new ArchiveNotes { UserEditableNotes = newNotes };
          using ( var memStream = new MemoryStream())
          {
            FileSerializableObject<ArchiveNotes>.SerializeToStreamViaXmlSerializer( newNotesObject, memStream, null);
            // Serialising leaves the position at the end of the stream; rewinding lets the zip
            // writer copy the XML from its first byte.
            memStream.Seek( 0, SeekOrigin.Begin);
            FileSystemFuncs.WriteZipEntryViaStream( zipFilePath, "Notes.xml", memStream);
          }
        }
        catch ( Exception e)
        {
          mTrace.TraceEvent( TraceEventType.Error, 0,
                             string.Format( "SetNotesOnArchive: Cannot serialise notes: {0}", e));
          throw;
        }
      }
      else
      {
        FileSystemFuncs.SetComment(zipFilePath, newNotes);
      }

      // Raised for both storage paths with a null sender, so handlers must take the archive from
      // ZipFilePath rather than from sender.
      UserNotesChanged?.Invoke(null, new UserNotesChangedEventArgs { ZipFilePath = zipFilePath, Notes = newNotes });
    }

    public string GetUserNotesOnArchive(string zipFilePath)
    {
      if (FileSystemFuncs.ZipEntryExists(zipFilePath, "Notes.xml"))
      {
        using ( var memStream = new MemoryStream())
        {
          FileSystemFuncs.ReadZipEntryToStream( zipFilePath, "Notes.xml", memStream);
          // Rewound so the deserialiser starts at the first byte of the entry just copied in.
          memStream.Seek( 0, SeekOrigin.Begin);
          ArchiveNotes notes = null;
          try
          {
            notes = FileSerializableObject<ArchiveNotes>.DeserializeFromStreamViaXmlSerializer( memStream, null);
          }
          catch ( Exception ex)
          {
            mTrace.TraceEvent( TraceEventType.Error, 0,
                               string.Format("{0}: Failed to read notes from file {{0}} {{1}}", nameof(GetUserNotesOnArchive)), zipFilePath, ex);
          }
          // A failed or null deserialisation yields an empty string rather than null.
          return notes != null ? notes.UserEditableNotes : "";
        }
      }
      return FileSystemFuncs.GetComment(zipFilePath);
    }
    
    /// <summary>
    /// Write the user notes to an xml file (e.g., on export)
    /// </summary>
    /// <param name="filePath">The path of the file to write the notes to, and later (e.g., import) we also know that as the xml export schema type</param>
    /// <param name="notes"></param>
    public void WriteUserNotesToXmlFile(string filePath, string notes)
    {
      // Any failure, such as an unwritable path, is only traced; the caller gets no sign that the
      // file was not written.
      try
      {
        var notesObject = new ArchiveNotes { UserEditableNotes = notes };

        FileSerializableObject<ArchiveNotes>.SerializeViaXmlSerializer( notesObject, filePath, null);
      }
      catch ( Exception ex)
      {
        mTrace.TraceEvent( TraceEventType.Error, 0,
                           "WriteUserNotesToXmlFile: Failed to write notes to file {0} {1}", filePath, ex);
      }
    }

    /// <summary>
    /// Read the user notes from an xml file (e.g., on import)
    /// </summary>
    /// <param name="filePath">The path of the export xml file to read the notes from, which will be the name of the xml export schema</param>
    /// <returns></returns>
    public string ReadUserNotesFromXmlFile(string filePath)
    {
      try
      {
        // A missing file is not treated as an error: a warning is traced and control falls through
        // to the empty-string return.
        if ( File.Exists( filePath))
        {
          var notes = FileSerializableObject<ArchiveNotes>.DeserializeViaXmlSerializer( filePath, null);
          return notes != null ? notes.UserEditableNotes : "";
        }
        else
          mTrace.TraceEvent( TraceEventType.Warning, 0,
                             "ReadUserNotesFromXmlFile: File '{0}' for reading notes does not exist", filePath);
      }
      catch ( Exception ex)
      {
        mTrace.TraceEvent( TraceEventType.Error, 0,
                           "ReadUserNotesFromXmlFile: Failed to read notes from file {0} {1}", filePath, ex);
      }
      // Reached for a missing file or any exception, so callers get an empty string instead of an
      // exception.
      return "";
    }
  }
}
