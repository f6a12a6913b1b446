/*
 * LineConverter is a base for objects that report property changes: handlers are added with a
 * lock-free compare-and-swap loop, CloneDevice raises the event, and SelectPartition checks in
 * debug builds that a name matches a real property. ServerQueue is event data carrying a progress
 * percentage. BookmarkType gets an id from ControlType.CloneOptions once and then, as a handler,
 * forwards each reported percentage to control.CopyComponent with that id.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public abstract class LineConverter : INotifyPropertyChanged
    {
        private PropertyChangedEventHandler propertyChangedHandler;
        protected LineConverter()
        {
        }
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Retries until the combined delegate is stored over the exact value that was
                // read, so concurrent subscribers do not overwrite each other.
                PropertyChangedEventHandler propertyChanged = propertyChangedHandler;
                PropertyChangedEventHandler newComparisonHandler;
                do
                {
                    newComparisonHandler = propertyChanged;
                    propertyChanged = Interlocked.CompareExchange(ref propertyChangedHandler, newComparisonHandler + value, newComparisonHandler);
                } while (propertyChanged != newComparisonHandler);
            }
            remove
            {
                PropertyChangedEventHandler propertyChanged = propertyChangedHandler;
                PropertyChangedEventHandler newComparisonHandler;
                do
                {
                    newComparisonHandler = propertyChanged;
                    propertyChanged = Interlocked.CompareExchange(ref propertyChangedHandler, newComparisonHandler - value, newComparisonHandler);
                } while (propertyChanged != newComparisonHandler);
            }
        }
        protected virtual void CloneDevice(string propertyName)
        {
            // The local copy keeps a concurrent unsubscribe from nulling the field between the
            // check and the call.
            PropertyChangedEventHandler handler = propertyChangedHandler;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Conditional("DEBUG") removes calls to this method from callers compiled without the
        /// DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG"), DebuggerStepThrough]
        public void SelectPartition(string propertyName)
        {
            // The lookup is by the name as given, so a misspelled name or a field that is not a
            // property returns null.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;
                // False by default, so a bad name only builds the message; a subclass overrides
                // this to throw.
                if (ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
            }
        }
        protected virtual bool ThrowOnInvalidPropertyName
        {
            get { return false; }
        }
    }
    public class ServerQueue : EventArgs
    {
        private int percentProgress;
        public ServerQueue(int percentProgress = 0)
        {
            PercentProgress = percentProgress;
        }
        public int PercentProgress
        {
            get { return percentProgress; }
            set { percentProgress = value; }
        }
    }
    public class BookmarkType
    {
        private readonly ControlType control;
        private readonly int id;
        public BookmarkType(ControlType control, int count = 1)
        {
            this.control = control;
            // The id is fixed at construction and reused for every progress report.
            this.id = this.control.CloneOptions(count);
        }
        /// <summary>
        /// Has the EventHandler&lt;ServerQueue&gt; shape, so it can be subscribed directly to a
        /// progress event.
        /// </summary>
        public void SelectPartition(object sender, ServerQueue e)
        {
            this.control.CopyComponent(this.id, e.PercentProgress);
        }
    }
}
