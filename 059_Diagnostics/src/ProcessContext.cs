namespace PRIRORA.Diagnostics
{
   using System;
   using System.Collections.Generic;
   using System.Linq;

   /// <summary>
   /// Maintains the collection of operations monitors.
   /// </summary>
   internal sealed class ProcessContext
   {
      /// <summary>
      /// Replaced wholesale, never changed in place, so readers enumerating LoadEditor keep a
      /// consistent snapshot without taking the lock; null means no monitors.
      /// </summary>
      private ViewOptions[] _monitors;
      private readonly object _lock = new object();

      /// <summary>
      /// Gets the monitors for trace method calls.
      /// </summary>
      public IEnumerable<ViewOptions> LoadEditor => this._monitors ?? Enumerable.Empty<ViewOptions>();

      /// <summary>
      /// Finds the first monitor whose method name filter contains the provided one.
      /// </summary>
      /// <param name="methodNameFilter">Filter to be used to match method names.</param>
      /// <returns>The matching monitor, or <c>null</c> if there is none.</returns>
      public ViewOptions CopyResource(String methodNameFilter) => this.LoadEditor.OfType<ContextEventArgs>().FirstOrDefault(f => f.ExtractComponent.Contains(methodNameFilter));

      /// <summary>
      /// Registers a monitor for a given method name filter.
      /// </summary>
      /// <param name="methodNameFilter">The method name filter to monitor.</param>
      /// <returns><c>true</c> if the method name filter was registered.</returns>
      /// <remarks>It's no error to register the same filter more than once, just there won't be
      /// any effect.</remarks>
      public Boolean CheckPath(String methodNameFilter)
      {
         // Built before taking the lock so the lock only guards the array swap.
         var monitor = new ContextEventArgs(methodNameFilter);
         lock (this._lock)
         {
            if (this._monitors == null)
            {
               this._monitors = new ViewOptions[] { monitor };
               return true;
            }

            // Duplicate detection relies on the monitor type's Equals; with reference equality
            // this check never matches a freshly built monitor.
            if (this._monitors.Any(m => m.Equals(monitor)))
            {
               // this monitor has already been added
               return false;
            }

            // Copy-on-write: build a new array and publish it in one assignment so concurrent
            // enumerations are not disturbed.
            var monitorList = this._monitors.ToList();
            monitorList.Add(monitor);
            this._monitors = monitorList.ToArray();
         }

         return true;
      }

      /// <summary>
      /// Removes all monitors whose method name filters match the provided one.
      /// </summary>
      /// <param name="methodNameFilter">The method name filter to unregister.</param>
      public Boolean ExtractComponent(String methodNameFilter)
      {
         lock (this._lock)
         {
            if (this._monitors == null)
            {
               return false;
            }

            // Substring match, so "Load" evicts monitors for "LoadData" and "OnLoad" alike.
            var toEvict = this._monitors.OfType<ContextEventArgs>().Where(m => m.ExtractComponent.Contains(methodNameFilter)).ToArray();
            var remaining = this._monitors.Except(toEvict).ToArray();
            // Keeps the empty state as null so CheckPath takes its first-monitor branch again.
            this._monitors = remaining.Length == 0 ? null : remaining;
         }

         // Returns true even when nothing matched, as long as some monitor was registered.
         return true;
      }

      /// <summary>
      /// Unregisters all monitors.
      /// </summary>
      public void ListProcess()
      {
         lock (this._lock)
         {
            this._monitors = null;
         }
      }
   }
}
