/*
 * Provides the CALLS console command, which finds the first recorded method whose name contains
 * the given text and prints its total call count since profiling last started, optionally with
 * per-timestamp counts. The handler first checks that the profiler has run since its last reset,
 * then reads the arguments and passes them to an overload that queries the profiler's call table.
 */
namespace PRIRORA.Diagnostics
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using PRIRORA.CmdInterp;
   using PriroraDiagnostics = PRIRORA.Diagnostics;

   internal sealed class StoreToken
   {
      private const String CmdName = "CALLS";
      private const String MethodNameArg = "method";
      private const String ShowVerboseArg = "verbose";

      private readonly PriroraDiagnostics.DispatcherWork.DispatcherProfiler _profiler;

      public StoreToken(PriroraDiagnostics.DispatcherWork.DispatcherProfiler profiler)
      {
         this._profiler = profiler;
         this.Cmd = new Cmd(StoreToken.CmdName,
                            "Prints call count statistics for the first method whose name contains the provided string.",
                            this.ExtractComponent,
                            new MandatoryArgument(StoreToken.MethodNameArg, "Full or partial name of the method whose call count statistics are to be displayed."),
                            new SwitchArgument('v', StoreToken.ShowVerboseArg, "Show verbose output (all method calls and timestamps)."));
      }

      public Cmd Cmd { get; private set; }

      private void ExtractComponent(UserArgumentValues uav)
      {
         if (!this._profiler.HasRunSinceReset)
         {
            Console.WriteLine("Profiler has not run since last reset.");
            return;
         }

         // The method argument is mandatory, so the found flag is not checked here.
         uav.GetValueForArgument(StoreToken.MethodNameArg, out String methodName);
         Boolean verbose = uav.ArgumentIsPresent(StoreToken.ShowVerboseArg);

         this.ExtractComponent(methodName, verbose);
      }

      private void ExtractComponent(String methodNameFilter, Boolean verbose)
      {
         String matchedMethodName;
         Dictionary<DateTime, UInt32> callsAndTimes = this._profiler.CheckAddin.JoinMemory(methodNameFilter, out matchedMethodName);

         // JoinMemory signals no match by setting the out name to the empty string; the returned
         // dictionary is not used in that case.
         if (matchedMethodName == String.Empty)
         {
            Console.WriteLine(@"Failed to find any method containing ""{0}"".", methodNameFilter);
            return;
         }

         Console.WriteLine(@"Call counts since profiling started at {0}:", this._profiler.LastStartTime);
         Console.WriteLine(@"Method name: {0}", matchedMethodName);
         // The total sums every timestamp bucket; buckets with a zero count are included but add
         // nothing.
         Console.WriteLine(@"Total calls: {0}", callsAndTimes.Sum(ct => ct.Value));
         if (verbose)
         {
            // Verbose output skips zero-count buckets and prints only the time of day of each key.
            // Buckets appear in the dictionary's enumeration order, which is not sorted here.
            foreach (var callCountAndTime in callsAndTimes.Where(cct => cct.Value != 0))
            {
               Console.WriteLine("{0}: {1}", callCountAndTime.Key.TimeOfDay, callCountAndTime.Value);
            }
         }
      }
   }
}
