/*
 * Builds one shared MEF container over every .dll and .exe in the executable's directory, then
 * composes an importer for the requested component type so that MEF creates all exports of that
 * type. Run gets or lazily creates the container under a lock, then CheckComponent traces, calls
 * ComposeParts and, on a CompositionException, logs it to the trace source or the console before
 * rethrowing. The container is process-wide static state, created once and reused by every later
 * Run call.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;

using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib.Platform.Composition
{
   public static class BootstrapComposition
   {
      #region Private Static Data Members

      private static readonly object syncRoot    = new object();
      /// <summary>
      /// Null until the first Run; guarded by syncRoot.
      /// </summary>
      private static CompositionContainer container;

      #endregion

      #region Public Static Methods

      public static void Run<TComponent>(
         TraceSource      traceSource)
      {
         GetContainer(traceSource).CheckComponent<TComponent>(traceSource);
      }

      #endregion

      #region Private Static Methods

      private static CompositionContainer CheckComponent<TComponent>(
         this CompositionContainer c,
         TraceSource      traceSource)
      {
         PriroraAssert.Assert(c != null);

         try
         {
            traceSource?.TraceEvent(
                              TraceEventType.Information,
                              0,
                              $"{nameof(BootstrapComposition)}.{nameof(Run)} calling ComposeParts" +
                              $" on {typeof(TComponent)}");

            // The importer is created only to drive composition; satisfying its ImportMany is what
            // instantiates the exported components.
            c.ComposeParts(new InitComponentImporter<TComponent>());
         }
         catch (CompositionException e)
         {
            if (traceSource != null)
            {
               traceSource.TraceEvent(TraceEventType.Error, 0, e.ToString());
            }
            else
            {
               Console.WriteLine(e.ToString());
            }

            // Rethrowing with throw; keeps the original stack trace for the caller.
            throw;
         }

         return c;
      }

      private static CompositionContainer GetContainer(
         TraceSource traceSource)
      {
         lock (syncRoot)
         {
            // Only the first caller builds the catalogs, so only that call's traceSource receives
            // the assembly load warnings; later calls reuse the container whatever traceSource
            // they pass.
            if (container is null)
            {
               var myDirectory = ProcessUtil.ExecutableDirectory;

               container = new CompositionContainer(
                                 new AggregateCatalog(
                                    new SafeDirectoryCatalog(myDirectory, @"*.dll", traceSource),
                                    new SafeDirectoryCatalog(myDirectory, @"*.exe", traceSource)));
            }

            return container;
         }
      }

      #endregion
   }
}
