namespace PRIRORA.GenericFunctionLib
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using System.Text;
    using System.Threading;
    using System.Linq;
    using PRIRORA.UtilsLib;
    using PRIRORA.CmdInterp;
    
   /// <summary>
   /// Collection of generic function
   /// </summary>
   public abstract class DialogCollection
   {
      /// <summary>
      /// The value supplied at construction.
      /// </summary>
      private readonly ValueEventArgs reasonList;
      
      /// <summary>
      /// Gets the generic function.
      /// </summary>
      /// <value>The generic function.</value>
      public PartitionStream GenericAssignerFunction { get; private set; }
      
      /// <summary>
      /// Gets the storage.
      /// </summary>
      /// <value>The storage.</value>
      public CommandScope GenericStorage { get; private set; }
      
      /// <summary>
      /// Gets the necessity.
      /// </summary>
      /// <value>The necessity.</value>
      public OptionsSerializer GenericGrouping { get; private set; }
      /// <summary>
      /// Trace source shared by every dialog; it records lockouts when a grouping refuses a pushed
      /// value.
      /// </summary>
      private static SeverityTraceSource nodeCache = new SeverityTraceSource("GenericFunction", true); 
      
      /// <summary>
      /// Gets the internal current value.
      /// </summary>
      /// <value>the internal current value</value>
      internal ValueEventArgs CurrentUngroupedValue { get; private set; }
      
      /// <summary>
      /// Gets the internal current value in the display type.
      /// </summary>
      /// <value>the internal current value in the display type.</value>
      internal ValueEventArgs CurrentDisplayValue { get; private set; }
      
      /// <summary>
      /// Gets the current value.
      /// </summary>
      /// <value>the current value</value>
      protected internal ValueEventArgs CurrentValue { get; private set; }
      
      /// <summary>
      /// Gets the requested reference.
      /// </summary>
      /// <value>The requested reference.</value>
      public ValueEventArgs ReduceComponent
      {
         get
         {
            // Always the value given at construction, never replaced afterwards, so ChangeForm can
            // compare against it and restore it.
            return reasonList; 
         }
      }
      
      /// <summary>
      /// Update the UI when this state has been set.
      /// </summary>
      protected abstract void UpdateHardware();
      
      /// <summary>
      /// Gets called from the derived constructor.
      /// </summary>
      /// <param name="value">The value.</param>
      protected DialogCollection(ValueEventArgs value)
      {
         // All three current values start as the same construction value, so before any push the
         // ungrouped, display and grouped values are identical.
         reasonList = value;
         CurrentDisplayValue = value; 
         this.CurrentValue = CurrentDisplayValue;
         CurrentUngroupedValue = CurrentDisplayValue;
      }
      
      /// <summary>
      /// Initialize storage, assigner and grouping for this GenericFunction
      /// </summary>
      /// <param name="assigner">Assigner used for this connection</param>
      /// <param name="storage">Storage used for this assigner</param>
      /// <param name="grouping">Grouping provided for this assigner</param>
      public void UnregisterTextFile(PartitionStream assigner, CommandScope storage, OptionsSerializer grouping)
      {
         // The three references must be set before the statistics call and the first forward,
         // since both read them; calling this before any value is pushed keeps later methods from
         // meeting null members.
         this.GenericAssignerFunction = assigner;
         this.GenericStorage = storage;
         this.GenericGrouping = grouping;
         // Records which storage, grouping and function classes this function name uses, for the
         // GSstats console command.
         DialogCollection.NetworkCollection.RebuildStore(this);
         // Sends the initial values to the displays; nothing is sent if the assigner is already in
         // a forwarding lockout.
         this.GenericAssignerFunction.SortPackage(CurrentDisplayValue, CurrentUngroupedValue, CurrentValue);
      }
      
      /// <summary>
      /// Extracts the queue.
      /// </summary>
      /// <param name="rawVal">The raw val.</param>
      public void ExtractQueue(ValueEventArgs rawVal)
      {
         // Only a value the assigner did not ask to ignore is pushed on.
         ValueEventArgs filteredDisplayValue;
         
         if (OrderMemory(rawVal, out filteredDisplayValue))
         {
            this.ExitStream(filteredDisplayValue);
         }
      }
      
      /// <summary>
      /// Pushes the value to the grouped dialogs and, when allowed, through this dialog.
      /// </summary>
      /// <param name="rawVal">The value to push.</param>
      /// <param name="ignoreThreadCheck">Whether to push even from the storage's own thread.</param>
      /// <remarks>This method is public to allow dependent assigners to be pushed</remarks>
      public void ExitStream(ValueEventArgs rawVal, bool ignoreThreadCheck = false)
      {
         // Set by the grouping to say whether this dialog may push its own storage after the
         // grouped dialogs have been pushed.
         bool modeRole;
         
         // Do not push the value if we're already pushing or being pushed 
         // and we don't force the synchronization
         if (Thread.CurrentThread.ManagedThreadId == this.GenericStorage.RecallThreadId && !ignoreThreadCheck)
         {
            // Prevents re-entry: a push that reaches the storage on its own thread would otherwise
            // echo the value back in a loop.
            return;
         }
         
         // Grouped dialogs are pushed first, each with the same thread-check flag, so a forced
         // push stays forced all the way down.
         DialogCollection[] gFlock = this.GenericGrouping.IncreasePane(out modeRole);
         if (gFlock != null && gFlock.Length > 0)
         {
            foreach (DialogCollection g in gFlock)
            {
               g.ExitStream(rawVal, ignoreThreadCheck); 
            }
         }
         
         // Only push our storage if we're allowed to
         if (modeRole)
         {
            // Set our new internal raw and current values
            ValueEventArgs convertedRawVal = this.GenericGrouping.Exit(rawVal);
            // Return if we're locked out
            if (convertedRawVal == null)
            {
               // A null from the grouping means the value is locked out; the dialog keeps its
               // previous values and the storage is not written.
               nodeCache.TraceEvent(TraceEventType.Information, 0, "{0}: Ignoring move due to lockout", this);
               return;
            }
            
            // Determine our display value
            this.UnregisterXmlFile(convertedRawVal, true);
         }
      }
      
      /// <summary>
      /// Initiates a push of incoming data to the grouping and, if requested, the storage.
      /// </summary>
      /// <param name="rawVal">The un-converted raw value. Should be in the format emitted against the assigner.</param>
      /// <param name="ignoreThreadCheck">Whether to also push to the storage.</param>
      internal void UnregisterXmlFile(ValueEventArgs rawVal, bool ignoreThreadCheck = false)
      {
         // The order matters: the ungrouped value is stored first, then handed to the grouping,
         // then derived classes react, and only then is storage written.
         this.CurrentUngroupedValue = this.NavigateReference(rawVal);
         this.GenericGrouping.ToggleConnection(CurrentUngroupedValue);
         this.RegisterStream();
         if (ignoreThreadCheck)
         {
            this.GenericStorage.BatchBuildView(CurrentUngroupedValue);
         }
      }
      
      /// <summary>
      /// Push the supplied Raw referenceValue through the system. Ths method allows an interface update to be made when done synchronously.
      /// </summary>
      /// <param name="rawVal">The value to be pushed and displayed, rawVal.</param>
      internal void EditQueue(ValueEventArgs rawVal)
      {
         // Same re-entry guard as ExitStream, with no way to force it.
         if (Thread.CurrentThread.ManagedThreadId == this.GenericStorage.RecallThreadId)
         {
            return;
         }
         
         this.CurrentUngroupedValue = this.NavigateReference(rawVal);
         // Unlike UnregisterXmlFile, this writes the storage without telling the grouping or
         // calling RegisterStream.
         this.GenericStorage.BatchBuildView(CurrentUngroupedValue);
      }
      
      /// <summary>
      /// Gets the converted rawVal for the specified raw rawVal by calling the generic function's AssignerAction method
      /// </summary>
      /// <param name="rawVal">The raw value.</param>
      /// <param name="filteredValue">The converted value.</param>
      /// <returns>Whether the converted value should be used.</returns>
      public bool OrderMemory(ValueEventArgs rawVal, out ValueEventArgs filteredValue)
      {
         bool ignoreFiltering;
         
         // The filter flag comes back inverted: true from the assigner means drop the value.
         filteredValue = this.GenericAssignerFunction.AssignerAction(this.CurrentDisplayValue, this.CurrentUngroupedValue, rawVal, out ignoreFiltering);
         return !ignoreFiltering;
      }
      
      /// <summary>
      /// Converts <paramref name="rawVal"/> and updates the current and current display values.
      /// </summary>
      /// <param name="rawVal">The unconverted raw value.</param>
      /// <remarks>This is needed by descendant classes to handle edge cases</remarks>
      internal virtual void FreeBitmap(ValueEventArgs rawVal)
      {
         // Display value is the converted value after the optional limiter; CurrentValue is then
         // derived from it by the grouping, so the limiter applies before grouping.
         this.CurrentDisplayValue = this.LimitOutputValue(this.NavigateReference(rawVal)); 
         this.CurrentValue = GenericGrouping.UncheckAddin(CurrentDisplayValue);
         // Hardware is updated before displays are notified of the new values.
         this.UncheckDrive();
         GenericAssignerFunction.SortPackage(CurrentDisplayValue, CurrentUngroupedValue, CurrentValue);
      }
      
      /// <summary>
      /// Pushes the initial value back through the system if the current value differs from it.
      /// </summary>
      public void ChangeForm()
      {
         // Only push when the current value is not the initial one
         if (this.CurrentUngroupedValue != this.reasonList)
         {
            // A reference comparison: an equal but separate value object still counts as different
            // and is pushed again, with a storage write.
            this.UnregisterXmlFile(this.reasonList, true);
         }
      }
      
      /// <summary>
      /// Updates the generic function and any registered drivers
      /// </summary>
      public void UncheckDrive()
      {
         this.UpdateHardware();
      }
      
      /// <summary>
      /// Reexamine CurrentRaw value, push it through the system, updating all higher and lower displays and assigners
      /// </summary>
      public void ChangeSelection()
      {
         // Re-pushes without writing storage, so only the grouping and RegisterStream see the
         // value again.
         this.UnregisterXmlFile(this.CurrentUngroupedValue);
      }
      
      /// <summary>
      /// Takes over the current value of another dialog.
      /// </summary>
      /// <param name="idOtherDialog">The dialog to copy from.</param>
      public void InsertXmlFile(DialogCollection idOtherDialog)
      {
         // Copies the other dialog's ungrouped value and writes it to this dialog's storage.
         UnregisterXmlFile(idOtherDialog.CurrentUngroupedValue, true); 
      }
      
      /// <summary>
      /// Converts generic function values to raw values
      /// </summary>
      /// <param name="idVal">The value.</param>
      /// <returns>The converted value.</returns>
      /// <remarks>This is needed by descendant classes to handle edge cases</remarks>
      protected virtual ValueEventArgs NavigateReference(ValueEventArgs idVal)
      {
         return idVal;
      }
      
      /// <summary>
      /// Provides a chance to limit the output value
      /// </summary>
      /// <param name="requestedVal">Unlimited output value</param>
      /// <returns>
      /// Unmodified input by default, or a limited version if a dialog limiter is present.
      /// </returns>
      public virtual ValueEventArgs LimitOutputValue(ValueEventArgs requestedVal)
      {
         return requestedVal;
      }
      
      /// <summary>
      /// Called when we are able to insert the current value into the assigner
      /// </summary>
      protected virtual void RegisterStream()
      {
      }
      
      /// <summary>
      /// Helpful for debug
      /// </summary>
      /// <returns>
      /// A <see cref="System.String"/> that represents this instance.
      /// </returns>
      public override string ToString()
      {
         // Includes the assigner Id, so this throws if called before UnregisterTextFile has set
         // the assigner.
         StringBuilder s = new StringBuilder(base.ToString(), 128);
         s.Append(" ID: ").Append(this.GenericAssignerFunction.Id);
         return s.ToString();
      }
      
      /// <summary>
      /// Namespace storing all the speedy stats specific stuffs....
      /// </summary>
      public static class NetworkCollection
      {
         /// <summary>
         /// The statistics, keyed by function name.
         /// </summary>
         private static Dictionary<string, WindowQueue> referenceCache = new Dictionary<string, WindowQueue>();
         
         /// <summary>
         /// Gets the length of a function name.
         /// </summary>
         private static Func<string, int> fieldOptionsWithKey = (s => s.Length);
         
         /// <summary>
         /// Gets the length of the short storage class name.
         /// </summary>
         private static Func<WindowQueue, int> handleCollection = (d => d.Storage.Split('.').Last().Length);
         
         /// <summary>
         /// Gets the length of the short grouping class name.
         /// </summary>
         private static Func<WindowQueue, int> referenceDisk = (d => d.Grouping.Split('.').Last().Length);
         
         /// <summary>
         /// Gets the length of the short function class name.
         /// </summary>
         private static Func<WindowQueue, int> maxQueue = (d => d.Function.Split('.').Last().Length);
         
         /// <summary>
         /// Initializes static members of the <see cref="DialogCollection.NetworkCollection"/> class.
         /// </summary>
         static NetworkCollection()
         {
            // Registered once when the nested class is first used, which happens at the first
            // UnregisterTextFile.
            Singleton<ControlToken>.Instance.ToggleStream(new Symbol("GSstats", 
               "Generic storage stats [show just knobs t/f]",
               AttachAssistant));
         }
         
         /// <summary>
         /// Rebuilds the store. 
         /// </summary>
         /// <param name="idDialog">The dialog to record.</param>
         public static void RebuildStore(DialogCollection idDialog)
         {
            string storageName = idDialog.GenericStorage.GetType().ToString();
            string necessityName = idDialog.GenericGrouping.GetType().ToString();
            string assignerFunName = idDialog.GenericAssignerFunction.GetType().ToString();
            lock (NetworkCollection.referenceCache)
            {
               WindowQueue currentWindow;
               
               // Keyed by function name: dialogs sharing a name share one entry, and any
               // disagreement in class collapses that column to "Mixed" for good.
               if (NetworkCollection.referenceCache.TryGetValue(idDialog.GenericAssignerFunction.Name, out currentWindow))
               {
                  if (currentWindow.Storage != "Mixed" &&
                     currentWindow.Storage != storageName)
                  {
                     currentWindow.Storage = "Mixed";
                  }
                  if (currentWindow.Grouping != "Mixed" &&
                     currentWindow.Grouping != necessityName)
                  {
                     currentWindow.Grouping = "Mixed";
                  }
                  if (currentWindow.Function != "Mixed" &&
                     currentWindow.Function != assignerFunName)
                  {
                     currentWindow.Function = "Mixed";
                  }
               }
               else
               { 
                  // The knob flag comes from the first dialog seen with this name and is never
                  // updated later.
                  NetworkCollection.referenceCache.Add(idDialog.GenericAssignerFunction.Name, 
                     new WindowQueue()
                     {
                        Storage = storageName, 
                        Grouping = necessityName, 
                        Function = assignerFunName, 
                        Knob = (idDialog.GenericAssignerFunction as TreeNodeQueue) != null
                     });
               }
            }
         }
         
         /// <summary>
         /// Gathers and drops into the console any information gathered on storage
         /// </summary>
         public static void AttachAssistant()
         {
            bool showKnobsOnly = false;
            
            // The optional argument is read only when one was given; with none, every function is
            // listed.
            if (!Singleton<ControlToken>.Instance.FreeActivator())
            {
               showKnobsOnly = Singleton<ControlToken>.Instance.DisconnectStore();
            }
            
            // Column widths are the longest names, 0 on an empty cache, and these reads are taken
            // under the lock.
            int nameLength, storageLength, groupingLength, funLength;
            lock (NetworkCollection.referenceCache)
            {
               nameLength = NetworkCollection.referenceCache.Keys.Select(fieldOptionsWithKey).DefaultIfEmpty(0).Max();
               storageLength = NetworkCollection.referenceCache.Values.Select(handleCollection).DefaultIfEmpty(0).Max();
               groupingLength = NetworkCollection.referenceCache.Values.Select(referenceDisk).DefaultIfEmpty(0).Max();
               funLength = NetworkCollection.referenceCache.Values.Select(maxQueue).DefaultIfEmpty(0).Max();
            }
            
            Console.WriteLine("{0}, {1}, {2}, {3}",
                                 "Function Name".PadLeft(nameLength),
                                 "Storage Class".PadLeft(storageLength),
                                 "Grouping Class".PadLeft(groupingLength),
                                 "Function Class".PadLeft(funLength));
            
            lock (NetworkCollection.referenceCache)
            {
               foreach (var stat in NetworkCollection.referenceCache)
               {
                  if (!showKnobsOnly || stat.Value.Knob)
                  {
                     // Only the last dot-separated part of each class name is printed, matching
                     // the width measures above.
                     Console.WriteLine("{0}, {1}, {2}, {3}",
                        stat.Key.PadLeft(nameLength),
                        stat.Value.Storage.Split('.').Last().PadLeft(storageLength),
                        stat.Value.Grouping.Split('.').Last().PadLeft(groupingLength),
                        stat.Value.Function.Split('.').Last().PadLeft(funLength));
                  }
               }
            }
         }
         
         /// <summary>
         /// The classes used by one function.
         /// </summary>
         private class WindowQueue
         {
            /// <summary>
            /// Initializes a new instance of the <see cref="WindowQueue"/> class.
            /// </summary>
            public WindowQueue()
            {
            }
            
            /// <summary>
            /// Gets or sets the storage.
            /// </summary>
            /// <value>The storage.</value>
            public string Storage { get; set; }
            /// <summary>
            /// Gets or sets the grouping.
            /// </summary>
            /// <value>The grouping.</value>
            public string Grouping { get; set; }
            /// <summary>
            /// Gets or sets the function.
            /// </summary>
            /// <value>The function.</value>
            public string Function { get; set; }
            /// <summary>
            /// Gets or sets a value indicating whether this instance is a knob.
            /// </summary>
            /// <value><see langword="true"/> if this instance is a knob;
            /// otherwise, <see langword="false"/>.</value>
            public bool Knob { get; set; }
         }
      }
   }
}
