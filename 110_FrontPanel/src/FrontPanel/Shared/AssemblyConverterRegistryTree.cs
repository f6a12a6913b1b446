/*
 * Handles a user request to stop an application. When MenuSerializerStubLoader.CloneDevice is
 * true, the app id is passed to FormatQueue.ExitTreeNode with a "User requested restart" reason.
 * Otherwise every local process with the given name is killed. Each step is written to the
 * severity trace sources, user actions to UserActionTrace and system actions to SystemEventTrace.
 */
using System;
using System.Diagnostics;

using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerClientLib;

namespace FrontPanel.Shared
{
    public static class AssemblyConverterRegistryTree
   {
      public static void ConnectWindow(string appId, string processName )
      {
         SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information,
                                                               0,
                                                               "User requested kill process with ID {0}, name {1}",
                                                               appId, processName );
         
         // The flag selects which argument matters: only appId is used on the restart path, only
         // processName on the kill path.
         if ( MenuSerializerStubLoader.CloneDevice )
         {
            RequestRestart(appId);
         }
         else
         {
            KillProcesses(processName);
         }
      }

      private static void RequestRestart( string appId )
      {
         SeverityTraces.SystemEventTrace.TraceEvent( TraceEventType.Information,
                                                                     0,
                                                                     "Requesting SSS restart app with ID {0}",
                                                                     appId );

            MenuSerializerStubLoader.FormatQueue.ExitTreeNode( appId, "User requested restart" );
      }

      /// <summary>
      /// A name that matches no running process gives an empty array, so nothing is killed and only
      /// the request is traced.
      /// </summary>
      private static void KillProcesses( string processName )
      {
            SeverityTraces.UserActionTrace.TraceEvent( TraceEventType.Information,
                                                                     0,
                                                                     "User requested kill processes with name {0}",
                                                                     processName );

            // The try wraps the whole loop, so the first process that fails to die stops the
            // remaining kills. The exception is logged at Error level and is not rethrown.
            try
         {
            foreach ( Process process in Process.GetProcessesByName( processName ) )
            {
               SeverityTraces.SystemEventTrace.TraceEvent( TraceEventType.Information,
                                                                           0,
                                                                           "Manually killing process {0}",
                                                                           process.ProcessName );

               process.Kill();
            }
         }
         catch ( Exception e )
         {
            SeverityTraces.SystemEventTrace.TraceEvent( TraceEventType.Error,
                                                                        0,
                                                                        "Could not manually kill process {0} with {1}",
                                                                        processName, e );
         }
      }
   }
}
