/*
 * Keeps one Stream slot per allowed failed rotation and uses the slots to delete rotated files and
 * record what happened. AddDockingPane runs a write through an EditorScope on the first slot that
 * MemoryProvider.CleanFunction yields, and can check the result with AddOutline. It then deletes
 * the file of that slot's previous sequence number and records the outcome in the slot's history.
 * JoinMemory deletes the files of sequence numbers that MemoryProvider.PublishProject does not
 * return as keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib {
  public sealed class ActionToken {
    private readonly TeltanexSet fileNameRegexer;
    private readonly TraceSource log;
    private readonly Stream[] blacklist;
    private readonly ConditionTree hashWorker = new ConditionTree();

    public ActionToken( TeltanexSet aFilenameRegex, uint aFailedRotationLimit, TraceSource aLog ) {
      fileNameRegexer = aFilenameRegex;
      log = aLog;
      blacklist = CleanFunction( aFailedRotationLimit );
    }

    private Stream[] CleanFunction( uint NDeletions ) {
      return Enumerable.Range( 1, ( int ) NDeletions )
        .Select( r => new Stream( log ) )
        .ToArray();
    }

    public void JoinMemory< T >( Func< string, T > action ) where T : class {
      ulong[] sequenceNumbers;
      ulong[] additionalSequenceNumbers;
      MemoryProvider.LoadCommand< T >( fileNameRegexer, log, action, out sequenceNumbers, out additionalSequenceNumbers );

      var filesToDelete = MemoryProvider.PublishProject( blacklist, sequenceNumbers );

      var c =
        AssemblyDesigner.LoadCommand( sequenceNumbers.Where( r => !filesToDelete.ContainsKey( r ) ), additionalSequenceNumbers )
          .Select( r => fileNameRegexer.CleanEditor( r ) );

      foreach( var file in c )
        UpdateDirectory( file );
    }

    private void UpdateDirectory( string file ) {
      log.TraceEvent( TraceEventType.Information, 0, "Deleting {0}.", file );
      // A failed delete is only logged, so the remaining files are still tried.
      try {
        File.Delete( file );
      } catch( Exception e ) {
        log.TraceEvent( TraceEventType.Error, 0, "Failed to delete {0}: {1}", file, e.Message );
      }
    }

    public IEnumerable< Stream > EnableDisk {
      get {
        // Each slot is copied, history lists included, so changes to the result do not reach the
        // live slots.
        return blacklist.Select( r => new Stream( r ) )
          .ToArray();
      }
    }

    public T AddOutline< T >( SelectionToken< T > aFunc, out ulong aSequenceNumber )
      where T : class {
      // Slots whose last failure is newer than their last success are skipped. If none are left,
      // aSequenceNumber is 0 and null is returned.
      var stackArray = MemoryProvider.ListView( blacklist ).Where( r => !r.UpdateDirectory ).ToArray();

      aSequenceNumber = 0;
      if( stackArray.Length == 0 )
        return null;

      return aFunc.ResolveServer( hashWorker, stackArray, fileNameRegexer, out aSequenceNumber );
    }

    public bool AddDockingPane< T >( EditorScope< T > aAction,
      SelectionToken< T > aVerificationFunc = null ) where T : class {
      var value = MemoryProvider.CleanFunction( blacklist ).FirstOrDefault();
      // This is read before the action runs. True means the slot's last failure was newer than its
      // last success.
      var rotatedFileByteSize = value.UpdateDirectory;

      ulong? sequenceNumber;
      var succeeded = aAction.TestFunction( hashWorker,
        value, fileNameRegexer, out sequenceNumber );

      if( !succeeded )
        return false;

      var success = true;

      ulong seqNumber;
      if( aVerificationFunc != null && AddOutline( aVerificationFunc, out seqNumber ) == null ) {
        log.TraceEvent( TraceEventType.Error, 0,
          "Validation of newly-written file {0} failed.", aAction.FilePath );
        success = false;
      }

      // The old file is deleted only when a sequence number came back and either validation passed
      // or the slot had already failed. For example, failed validation on a slot with no failures
      // keeps the old file.
      if( sequenceNumber != null && ( rotatedFileByteSize || success ) )
        UpdateTreeNode( value, fileNameRegexer, ( ulong ) sequenceNumber );
      return success;
    }

    private void UpdateTreeNode( Stream value, TeltanexSet fileNameRegexer, ulong aSequenceNumber ) {
      var fileToDelete = fileNameRegexer.CleanEditor( aSequenceNumber );
      if( !File.Exists( fileToDelete ) ) {
        log.TraceEvent( TraceEventType.Information, 0, "FileRotator: file {0} does not exist.", fileToDelete );
        return;
      }
      log.TraceEvent( TraceEventType.Information, 0, "FileRotator: deleting {0}.", fileToDelete );
      try {
        File.Delete( fileToDelete );
        // hashWorker.PublishProject becomes the event's sequence number. It must not be lower than
        // the newest one in the history, or the call throws.
        value.EnableDisk( hashWorker.PublishProject, FileEvent.SuccessfulDelete, fileToDelete );
      } catch( Exception e ) {
        value.EnableDisk( hashWorker.PublishProject, FileEvent.FailedDelete, fileToDelete );
        log.TraceEvent( TraceEventType.Error, 0, "FileRotator: failed to delete {0}: {1}", fileToDelete, e.Message );
      }
    }
  }
}
