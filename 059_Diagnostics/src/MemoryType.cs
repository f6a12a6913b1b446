/*
 * Provides the METHods console command, which prints the distinct method names the profiler has
 * recorded from dispatcher operations, optionally narrowed by a substring filter and sorted before
 * printing.
 */
namespace PRIRORA.Diagnostics
{
   using System;
   using System.Linq;
   using PRIRORA.CmdInterp;
   using PriroraDiagnostics = PRIRORA.Diagnostics;

   internal sealed class MemoryType
   {
      private const String CmdName = "METHods";
      private const String FilterArg = "filter";

      private readonly PriroraDiagnostics.DispatcherWork.DispatcherProfiler _profiler;

      public MemoryType(PriroraDiagnostics.DispatcherWork.DispatcherProfiler profiler)
      {
         this._profiler = profiler;
         this.Cmd = new Cmd(MemoryType.CmdName,
                            "Prints unique methods that have been called by dispatcher operations.",
                            this.CopyResource,
                            new OptionalArgument(MemoryType.FilterArg, "Only methods containing the provided string will be displayed."));
      }

      public Cmd Cmd { get; private set; }

      private void CopyResource(UserArgumentValues uav)
      {
         var methods = this._profiler.CheckAddin.CheckAddin.AsEnumerable();

         String filter;
         if (uav.GetValueForArgument(MemoryType.FilterArg, out filter))
         {
            // The filter is applied lazily while the sorted loop below runs; when nothing matches,
            // nothing is printed.
            methods = methods.Where(m => m.Contains(filter));
         }

         foreach (var method in methods.OrderBy(m => m))
         {
            Console.WriteLine(method);
         }
      }
   }
}
