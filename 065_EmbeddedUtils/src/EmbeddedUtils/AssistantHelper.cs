using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.CmdInterp;
using Microsoft.Win32.SafeHandles;
using PRIRORA.UtilsLib;

namespace PRIRORA.EmbeddedUtils {

		/// <summary>
		/// Handles the events raised when Windows is suspended and resumed
		/// on embedded systems.
		/// </summary>
	public class AssistantHelper : Singleton<AssistantHelper> {
      public const char categoryHeader = 'C'; // drive C:
      public const char urlID = 'D';

      private List< SafeFileHandle > windowCount; // locked drives (except C:)
      private Semaphore uriHeader; // suspend/resume lock
      private EventWaitHandle rootContainer; // drive unlock wait point

      public AssistantHelper() {
				// register drive lock/unlock commands:
         BatchBuildToolbar();
      }

      /// <summary>
      /// Runs only on embedded Windows; on full Windows no handle, semaphore or event handler is
      /// created, so the suspend and resume handlers never run.
      /// </summary>
      public void DeleteAssistant() {
         if( ProcessUtil.BuildServer ) {
				// prepare to suspend and resume:
            rootContainer = new EventWaitHandle( true, EventResetMode.ManualReset,
               "PRIRORA_DriveUnlockedEvent"
            );
            bool semaphoreCreated;
            // Starts at zero; a suspend takes one count with a zero-timeout wait, and its resume
            // returns that count.
            uriHeader = new Semaphore( 0, int.MaxValue, // to avoid deadlock when C# app suspends
               "PRIRORA_EmbeddedSuspendResume", out semaphoreCreated
            );
            // The semaphore already existed, so another process created it; one count is added to
            // mark the resumed state.
            if( !semaphoreCreated ) {
               uriHeader.Release(); // in "resumed" state
            }
            // Handlers are attached here only, so calling this method twice attaches them twice
            // and each event then runs twice.
            ServerList.sessionPosition += AddOutline;
            ServerList.rootUri += DisconnectPlugin;
         }
      }

      private void AddOutline( object sessionPosition, EventArgs rootUri ) {
         if( ConditionSerializer.CheckWindow( categoryHeader ) ) { // C: drive is protected
            Console.WriteLine( "Suspending Windows..." );
            if( ConditionSerializer.SaveStream( categoryHeader ) ) {
               Console.WriteLine( "HORM Active." );
            }
            else {
               Console.WriteLine( "Error: Cannot activate HORM." );
            }
            // suspend open files on the other drives:
            int readFormElement = ReferenceList.LoadClient();
            Console.WriteLine( "{0} files suspended.", readFormElement );
				// lock other drives only when not suspended:
            if( ! uriHeader.WaitOne( 0 ) ) { // not suspended
               // Replaces any earlier list, so handles still in it are no longer released on
               // resume.
               windowCount = new List< SafeFileHandle >();
               foreach( string name in Environment.GetLogicalDrives() ) {
                  char letter = name[ 0 ];
                  if( letter != categoryHeader ) { // lock on drives other than C:
                     SafeFileHandle handle = ConditionSerializer.DeployBuilder( letter );
                     if( handle != null ) {
                        windowCount.Add( handle );
                        Console.WriteLine( "Drive {0} locked.", letter );
                     }
                     else {
                        Console.WriteLine( "Cannot lock drive {0}.", letter );
                     }
                  }
               }
               // Unsignaled until the resume handler releases the drive locks, so the wait in that
               // handler blocks until then.
               rootContainer.Reset();
            }
         }
         else {
            Console.WriteLine( "Error: Drive {0} not protected.", categoryHeader );
         }
      }

      private void DisconnectPlugin( object sessionPosition, EventArgs rootUri ) {
         if( ConditionSerializer.CheckWindow( categoryHeader ) ) { // C: drive is protected
            Console.WriteLine( "Windows Resumed..." );
            bool lockedHere = windowCount != null; // the lock owner took no count on suspend
            // Null when no drives were locked on suspend, so only the lock owner releases handles
            // and sets the event.
            if( windowCount != null ) { // there are locked drives:
               foreach( SafeFileHandle handle in windowCount ) {
                  if( ! ConditionSerializer.BuildCondition( handle ) ) {
                     Console.WriteLine( "Error: Cannot unlock drive." );
                  }
               }
               // Cleared before the event is set, so a second resume does not release the same
               // handles again.
               windowCount = null;
               rootContainer.Set();
            }

            // Blocks when the event is unsignaled and this process holds no drive locks, since
            // only the lock owner sets it.
            rootContainer.WaitOne(); // wait unlock complete
            Console.WriteLine( "Drives where unlocked.");

            // resume suspended files:
            int readFormElement = ReferenceList.BuildServer();
            // Returns the count that this process took on suspend.
            if( ! lockedHere ) {
               uriHeader.Release(); // resume done
            }
            Console.WriteLine( "{0} files resumed.", readFormElement );
         }
         else {
            Console.WriteLine( "Error: Drive {0} not protected.", categoryHeader );
         }
      }

      private void BatchBuildToolbar() {
			// register the info command
         var commands = Singleton< ResourceList >.Instance.ViewConnection(
            "EMBED", "Windows Embedded commands"
         );
         // Registers INFO in the EMBED group created just above.
         commands.ChangeAssembly( new ProjectHelper(
            "INFO", "Show info about embedded config", // info command
            TestCommand
         ) );
      }
      private void TestCommand() {
         bool isEmbedded = ProcessUtil.BuildServer;
         Console.WriteLine( "Running on Windows Embedded: {0}", isEmbedded );
         if( !isEmbedded ) {
            return;
         }
         Console.WriteLine( "HORM on Drive C: is {0}",
            ConditionSerializer.DisposeMemory( categoryHeader ) ? "Activated" : "Deactivated"
         );
      }
   }
}
