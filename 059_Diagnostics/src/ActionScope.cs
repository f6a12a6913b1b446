/*
 * Provides the MONitor console command, which edits and prints the set of method-name monitors
 * held by the profiler's shared ProcessContext. The constructor builds the Cmd with ListProcess as
 * its handler. Each invocation picks one action from the parsed arguments, calls the matching
 * ProcessContext member and reports the result on the console. The context is taken from the
 * profiler rather than created here, so monitors added through this command are the same ones the
 * profiler's StubCollection informs as operations are posted and completed.
 */
namespace PRIRORA.Diagnostics
{
   using System;
   using PRIRORA.CmdInterp;
   using PriroraDiagnostics = PRIRORA.Diagnostics;

   internal sealed class ActionScope
   {
      private const Char TableRuleChar = '=';

      private const String CmdName = "MONitor";

      private const String FilterArg = "method";
      private const String RegisterArg = "register";
      private const String DeregisterArg = "deregister";
      private const String ClearArg = "clear";

      /// <summary>
      /// Shared with the profiler, so a registration made here takes effect for every operation it
      /// records afterwards.
      /// </summary>
      private readonly ProcessContext _monitors;

      public ActionScope(PriroraDiagnostics.DispatcherWork.DispatcherProfiler profiler)
      {
         this._monitors = profiler.JoinMemory.ListProcess;
         this.Cmd = new Cmd(ActionScope.CmdName,
                            "Configures monitoring of calls to be made by operations on the dispatcher queue; provide no arguments to see a summary.",
                            this.ListProcess,
                            new OptionalArgument(ActionScope.FilterArg, "Displays monitoring data for a given partial method name."),
                            new SwitchValueArgument('r', ActionScope.RegisterArg, "Registers monitoring of calls to methods containing given string."),
                            new SwitchValueArgument('d', ActionScope.DeregisterArg, "Deregisters monitoring of calls to methods containing given string."),
                            new SwitchArgument('c', ActionScope.ClearArg, "Clear by deregistering all monitoring."));
      }

      public Cmd Cmd { get; private set; }

      /// <summary>
      /// Only the first argument found is acted on, checked in the order filter, register,
      /// deregister, clear; supplying both register and clear only registers. With no arguments,
      /// control falls through to the summary.
      /// </summary>
      private void ListProcess(UserArgumentValues uav)
      {
         String methodNameFilterArg;
         if (uav.GetValueForArgument(ActionScope.FilterArg, out methodNameFilterArg))
         {
            this.ListConnection(methodNameFilterArg);
         }
         else if (uav.GetValueForArgument(ActionScope.RegisterArg, out methodNameFilterArg))
         {
            this.RebuildControl(methodNameFilterArg);
         }
         else if (uav.GetValueForArgument(ActionScope.DeregisterArg, out methodNameFilterArg))
         {
            this.DisableRegistry(methodNameFilterArg);
         }
         else if (uav.ArgumentIsPresent(ActionScope.ClearArg))
         {
            this.ViewPartition();
         }
         else
         {
            this.FindCommand();
         }
      }

      private static void JoinVector()
      {
         Console.WriteLine(new String(ActionScope.TableRuleChar, 30));
      }

      private void ListConnection(String methodNameFilterArg)
      {
         // Returns the first monitor whose registered filter contains the given text, so "Load"
         // finds a monitor registered for "OnLoaded"; null means no monitor matched.
         var monitor = this._monitors.CopyResource(methodNameFilterArg);
         if (monitor == null)
         {
            Console.WriteLine(@"Failed to find any monitor filtering by ""{0}"".", methodNameFilterArg);
            return;
         }

         Console.WriteLine(monitor);

         // Stacks are numbered from 1, each preceded by a 30-character rule, with one closing rule
         // after the last. JoinVector returns a copy taken under the monitor's lock, so hits
         // arriving while this prints are not shown.
         int stackCount = 1;
         foreach (var stack in monitor.JoinVector)
         {
            ActionScope.JoinVector();
            Console.WriteLine("Stack trace number {0}:", stackCount++);
            Console.WriteLine(stack);
         }

         ActionScope.JoinVector();
      }

      private void RebuildControl(String methodNameFilterArg)
      {
         // CheckPath reports false when an equal monitor is already registered, so registering the
         // same text twice prints the failure message and changes nothing.
         if (this._monitors.CheckPath(methodNameFilterArg))
         {
            Console.WriteLine(@"Registered operations-monitor for ""{0}"".", methodNameFilterArg);
         }
         else
         {
            Console.WriteLine(@"Failed to register operations-monitor for ""{0}"".", methodNameFilterArg);
         }
      }

      private void DisableRegistry(String methodNameFilterArg)
      {
         // ExtractComponent removes every monitor whose filter contains the text. It reports false
         // only when no monitors exist at all, and true whenever some exist, even if none matched.
         if (this._monitors.ExtractComponent(methodNameFilterArg))
         {
            Console.WriteLine(@"Deregistered operations-monitor for ""{0}"".", methodNameFilterArg);
         }
         else
         {
            Console.WriteLine(@"Failed to deregister operations-monitor for ""{0}"".", methodNameFilterArg);
         }
      }

      private void ViewPartition()
      {
         // Drops every monitor at once; the message is printed whether or not any were registered.
         this._monitors.ListProcess();
         Console.WriteLine("Deregistered all operations-monitoring.");
      }

      private void FindCommand()
      {
         Console.WriteLine("Operations-monitoring is configured as follows:");
         // LoadEditor yields an empty sequence when nothing is registered, so only the header line
         // is printed.
         foreach (var monitor in this._monitors.LoadEditor)
         {
            Console.WriteLine(monitor);
         }
      }
   }
}
