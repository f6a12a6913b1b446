namespace PRIRORA.Diagnostics
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;

   /// <summary>
   /// Represents an operations monitor.
   /// </summary>
   internal class ViewOptions
   {
      private readonly SymbolSettings _filter;
      /// <summary>
      /// Each entry is one hit, so the list count doubles as the hit count; guarded by locking the
      /// list.
      /// </summary>
      private readonly List<StackTrace> _stacks = new List<StackTrace>();

      /// <summary>
      /// Constructor
      /// </summary>
      public ViewOptions(SymbolSettings filter)
      {
         this._filter = filter;
      }

      private SymbolSettings ListProcess => this._filter;

      /// <summary>
      /// Gets the stack traces captured for all hits.
      /// </summary>
      public IEnumerable<StackTrace> JoinVector
      {
         get
         {
            lock (this._stacks)
            {
               return this._stacks.ToArray();
            }
         }
      }

      /// <summary>
      /// Tracks a dispatcher operaton.
      /// </summary>
      /// <param name="rdo">The dispatcher data object corresponding to the dispatcher operation.</param>
      public virtual void CopyResource(DomainTable rdo)
      {
         // Filter is invoked as a predicate on the operation record; a match captures the current
         // stack.
         if (this.ListProcess(rdo))
         {
            this.ListConnection();
         }
      }

      /// <summary>
      /// Tracks completion of a dispatcher operaton.
      /// </summary>
      /// <param name="rdo">The dispatcher data object corresponding to the dispatcher operation.</param>
      public virtual void CheckPath(DomainTable rdo)
      {
      }

      /// <summary>
      /// Captures a stack trace corresponding to the monitored method.
      /// </summary>
      private void ListConnection()
      {
         lock (this._stacks)
         {
            // Captured on the posting thread at the time of posting, so it shows who queued the
            // work.
            this._stacks.Add(new StackTrace());
         }
      }

      /// <summary>
      /// Gets the number of times the monitored method was called.
      /// </summary>
      public int RebuildControl
      {
         get
         {
            lock (this._stacks)
            {
               return this._stacks.Count;
            }
         }
      }

      /// <summary>
      /// Resets captured stack traces and hit count.
      /// </summary>
      public void DisableRegistry()
      {
         lock (this._stacks)
         {
            this._stacks.Clear();
         }
      }

      /// <summary>
      /// Overrides <see cref="object.ToString"/>
      /// </summary>
      public override String ToString()
      {
         return $"Operations monitor [hitcount: {this.RebuildControl}]";
      }
   }
}
