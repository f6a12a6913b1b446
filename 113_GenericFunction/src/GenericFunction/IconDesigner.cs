using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Base for a surface control. It keeps three values: the ungrouped value last applied, the
    /// display value, and the current value that grouping derives from the display value.
    /// ReduceDatabase must be called before any other member, because nearly every method uses the
    /// assigner function, storage or grouping.
    /// </summary>
    public abstract class IconDesigner
    {
        /// <summary>
        /// Time in seconds at which copy form was switched on
        /// </summary>
        private uint copyFormStartSeconds;

        /// <summary>
        /// Whether copy form has been switched on
        /// </summary>
        private bool copyFormSet;

        private static SeverityTraceSource trace = new SeverityTraceSource("GenericFunction", true);


        /// <summary>
        /// The value this designer was constructed with; used when resetting
        /// </summary>
        private readonly ValueEventArgs defaultValue;

        protected IconDesigner(ValueEventArgs initialValue)
        {
            // The constructor value is kept by reference so that EditBuilder can test it with
            // ReferenceEquals and restore it later.
            defaultValue = initialValue;
            // All three values start as the same instance, so a fresh designer has nothing to
            // reconcile before its first request.
            CurrentDisplayValue = initialValue;
            CurrentValue = CurrentDisplayValue;
            CurrentUngroupedValue = CurrentDisplayValue;
        }

        private MethodStack _genericAssignerFunction;
        public MethodStack GenericAssignerFunction
        {
            get { return _genericAssignerFunction;  }
            private set { _genericAssignerFunction = value; }
        }

        private NodeSet _genericStorage;
        public NodeSet GenericStorage
        {
            get { return _genericStorage; }
            private set { _genericStorage = value; }
        }

        private TeltanexDesigner _genericGrouping;
        public TeltanexDesigner GenericGrouping
        {
            get { return _genericGrouping; }
            private set { _genericGrouping = value; }
        }

        private ValueEventArgs _currentUngroupedValue;
        internal ValueEventArgs CurrentUngroupedValue
        {
            get { return _currentUngroupedValue;  }
            private set { _currentUngroupedValue = value; }
        }

        private ValueEventArgs _currentDisplayValue;
        internal ValueEventArgs CurrentDisplayValue
        {
            get { return _currentDisplayValue; }
            private set { _currentDisplayValue = value; }
        }

        private ValueEventArgs _currentValue;
        protected internal ValueEventArgs CurrentValue
        {
            get { return _currentValue; }
            private set { _currentValue = value; }
        }

        /// <summary>
        /// Returns true if copy form is on and it's been less than 300 seconds from when we set it
        /// </summary>
        public bool CopyForm
        {
            // Seconds are cut to uint on both sides and the subtraction is unsigned, so the 300
            // second window still works when the uint count wraps. For example, started at 100 and
            // read at 350, 250 < 300 gives true; read at 400, 300 is not below 300, so copy form
            // ends.
            get { return copyFormSet && (uint)(Stopwatch.GetTimestamp()/Stopwatch.Frequency) - copyFormStartSeconds < 300; }
            internal set
            {
                copyFormSet = value;
                // If they copy form go ahead and start the clock
                if (value)
                {
                    // The clock only restarts when copy form is switched on. Switching it off
                    // clears the flag but leaves the old start time unused.
                    copyFormStartSeconds = (uint)(Stopwatch.GetTimestamp() / Stopwatch.Frequency);
                }
            }
        }

        /// <summary>
        /// Returns the constructor value. FormHelper falls back to it when a requested enum is not
        /// allowed.
        /// </summary>
        public ValueEventArgs DisposeOptions
        {
            get { return defaultValue; }
        }

        /// <summary>
        /// Wires the designer to its collaborators and pushes the initial values to the displays.
        /// Assigner function, storage and grouping must all be set before the final call, which
        /// reads them.
        /// </summary>
        public void ReduceDatabase(MethodStack assignerFunction, NodeSet storage, TeltanexDesigner grouping)
        {
            GenericAssignerFunction = assignerFunction;
            GenericStorage = storage;
            GenericGrouping = grouping;
            // Touching ComponentTable runs its static constructor, which registers the stats
            // command once per process.
            IconDesigner.ComponentTable.EnablePane(this);
            GenericAssignerFunction.SearchFile(CurrentDisplayValue, CurrentUngroupedValue, CurrentValue);
        }

        public void BuildFile(ValueEventArgs requestedVal)
        {
            ValueEventArgs restrictedVal;
            // The assigner function may swap the requested value for another one; only that
            // returned value goes on to DisposeContext.
            var notRestricted = JoinXmlFile(requestedVal, out restrictedVal);
            if (notRestricted)
            {
                DisposeContext(restrictedVal);
            }
        }

        public void DisposeContext(ValueEventArgs requestedVal, bool forceChange = false)
        {
            // Requests made on the storage recall thread are dropped unless forced, so a recall is
            // not echoed back into the group.
            if (Thread.CurrentThread.ManagedThreadId == GenericStorage.RecallThreadId && !forceChange)
            {
                return;
            }

            bool groupWasRestricted;
            // The grouping returns the other designers to update and reports whether this
            // designer's move is restricted. The others get the same request before this designer
            // handles its own.
            var designerArray = GenericGrouping.EditDrive(out groupWasRestricted);
            if ((designerArray != null) && (designerArray.Length > 0))
            {
                foreach (var otherDesigner in designerArray)
                {
                    otherDesigner.DisposeContext(requestedVal, forceChange);
                }
            }

            if (groupWasRestricted)
            {
                // A null result means the grouping locked the move out, and the value is left
                // unchanged.
                var restrictedVal = GenericGrouping.CopyEmulator(requestedVal, true);
                // We don't know if 'restrictedVal' is different from CurrentValue at this point, its up to the grouping if it wants to 
                // return a new or the same value
                if (restrictedVal != null)
                {
                    CopyCommand(restrictedVal, true);
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "{0}: Ignoring move due to lockout", this);
                }
            }
        }

        /// <summary>
        /// Called when we're being asked to display 'requestedVal'.
        /// This method uses 'requestedVal' to alter what's being displayed and then
        /// calls UpdateDisk
        /// </summary>
        internal void CopyCommand(ValueEventArgs requestedVal, bool forceChange = false)
        {
            // The ungrouped value is set before the grouping and the JoinReference hook see it.
            // Only a forced change is written back to storage.
            CurrentUngroupedValue = SearchConfig(requestedVal);
            GenericGrouping.UpdateDisk(CurrentUngroupedValue);
            JoinReference();
            if (forceChange)
            {
                // Sending state back to index
                GenericStorage.ChangeAspect(CurrentUngroupedValue);
            }
        }

        /// <summary>
        /// Stores a new ungrouped value without touching the display or current values. Like
        /// DisposeContext, it ignores calls made on the recall thread.
        /// </summary>
        internal void QuotePage(ValueEventArgs requestedVal)
        {
            if (Thread.CurrentThread.ManagedThreadId == GenericStorage.RecallThreadId)
            {
                return;
            }
            CurrentUngroupedValue = SearchConfig(requestedVal);
            GenericStorage.ChangeAspect(CurrentUngroupedValue);

            // NOTE: We don't fix currentDisplayValue/CurrentValue here
        }

        /// <summary>
        /// Asks the assigner function whether the requested value may be applied.
        /// </summary>
        /// <param name="requestedVal">        
        /// </param>
        /// <param name="restrictedVal"> the new state. 
        /// This may or may not equal 'requestedVal' as the assigner function
        /// may change it to something else
        /// </param>
        /// <returns>
        /// True if the new state is valid to switch to
        /// False if the new state is restricted
        /// </returns>
        public bool JoinXmlFile(ValueEventArgs requestedVal, out ValueEventArgs restrictedVal)
        {
            bool conRestricted;
            restrictedVal = GenericAssignerFunction.ListPartition(CurrentDisplayValue, CurrentUngroupedValue, requestedVal, out conRestricted);
            var notRestricted = !conRestricted;
            return notRestricted;
        }

        /// <summary>
        /// Applies a new value to the display and the hardware, then updates the assigner function.
        /// </summary>
        internal virtual void CleanPlugin(ValueEventArgs requestedVal)
        {
            // The order matters: restrict, then convert for display, then group, then update
            // hardware, then notify the assigner function, so each step sees the value the step
            // before produced.
            CurrentDisplayValue = JoinCommand(SearchConfig(requestedVal));

            CurrentValue = GenericGrouping.ShowXmlFile(CurrentDisplayValue);
            NavigatePage();

            GenericAssignerFunction.SearchFile(CurrentDisplayValue, CurrentUngroupedValue, CurrentValue);
        }


        #region Values

        /// <summary>
        /// Causes the designer to switch back to the default value as found when constructed.
        /// </summary>
        public void EditBuilder() 
        {
            // Only bother to set if we're changing the value
            if (!ReferenceEquals(CurrentUngroupedValue, defaultValue))
            {
                // Forced, so the default is also written back to storage.
                CopyCommand(defaultValue, true);
            }
        }

        public void NavigatePage()
        {
            UpdateHardware();
        }

        public void QuoteMethod()
        {
            CopyCommand(CurrentUngroupedValue, false);
        }

        public void OrderToolbox()
        {
            GenericAssignerFunction.SearchFile(CurrentDisplayValue, CurrentUngroupedValue, CurrentValue);
        }

        public void CloseTeltanex(IconDesigner other)
        {
            // Copies another designer's ungrouped value into this one and forces it into storage.
            CopyCommand(other.CurrentUngroupedValue, true);
        }

        #endregion

        /// <summary>
        /// Override this to adjust the requested value before it is applied.
        /// </summary>
        /// <param name="requestedVal"> the requested value
        /// </param>
        /// <returns>
        /// value to apply
        /// </returns>
        protected virtual ValueEventArgs SearchConfig(ValueEventArgs requestedVal)
        {
            // Just shortcut through
            return requestedVal;
        }


        /// <summary>
        /// Converts a value into the value to be displayed.
        /// May be overridden to do something other than the default implementation, which returns the value unchanged
        /// </summary>
        /// <param name="requestedVal"></param>
        /// <returns>
        /// Value to display
        /// </returns>
        public virtual ValueEventArgs JoinCommand(ValueEventArgs requestedVal)
        {
            // Base default implementation just shortcuts through
            return requestedVal;
        }

        /// <summary>
        /// Hook run after each CopyCommand, once the grouping has been updated.
        /// </summary>
        protected virtual void JoinReference()
        {
            // no default implementation
        }

        /// <summary>
        /// Implemented by each device to bring its hardware up to date.
        /// </summary>
        protected abstract void UpdateHardware();

        /// <summary>
        /// ToString override to aid in debugging; shows the
        /// type and the ID of the assigner function
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder(base.ToString(), 128);
            // Throws if called before ReduceDatabase, because the assigner function is still null
            // then.
            sb.Append(" ID: ").Append(GenericAssignerFunction.Id);
            return sb.ToString();
        }

        /// <summary>
        /// Registers the generic storage stats command
        /// </summary>
        public static class ComponentTable
        {
            static ComponentTable()
            {
                // Registered once, when the type is first used, through the singleton command
                // interpreter.
                Singleton<PathConverter>.Instance.AddAddin(new TreeNodeSerializer("GSstats", "Generic storage stats [show just knobs t/f]", LoadPage));
            }

            // Required public method to force reference of class from other DLL
            public static void EnablePane(IconDesigner designer)
            {
            }

            /// <summary>
            /// Stub method which just prints a message saying the stats are unavailable
            /// </summary>
            public static void LoadPage()
            {
                Console.WriteLine("Generic function stats are only available in debug builds.");
            }
        }
    }

}
