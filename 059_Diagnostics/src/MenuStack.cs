/*
 * Records call stacks for dispatcher operations and keeps a named set of such monitors. MenuStack
 * captures a StackTrace whenever its filter accepts an operation passed to QuoteControl, guarding
 * its list with a lock and handing out copies. ContextSet adds a name that alone defines equality.
 * MenuLayout holds the monitors in an array that writers replace under syncRoot, so readers
 * enumerate a stable snapshot without locking.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.Diagnostics
{
    internal class MenuStack
    {
        private readonly List<StackTrace> stackTraces = new List<StackTrace>();
        private readonly ConnectionDictionary filter;

        public MenuStack(ConnectionDictionary filter)
        {
            this.filter = filter;
        }

        ConnectionDictionary Filter { get { return filter; } }

        /// <summary>
        /// Returns a copy made under the lock, so callers can enumerate while other threads keep
        /// recording.
        /// </summary>
        public IEnumerable<StackTrace> CleanComponent
        {
            get
            {
                lock ( stackTraces )
                    return stackTraces.ToArray();
            }
        }

        /// <summary>
        /// The filter delegate decides per operation; the trace is taken on the current thread, so
        /// it shows the caller's stack.
        /// </summary>
        public virtual void QuoteControl(NodeManager operation)
        {
            if ( Filter(operation) )
                RecordStackTrace();
        }

        public virtual void JoinPage(NodeManager operation)
        {
        }

        private void RecordStackTrace()
        {
            lock ( stackTraces )
                stackTraces.Add( new StackTrace() );
        }

        public int SortTemplate
        {
            get
            {
                lock ( stackTraces )
                    return stackTraces.Count;
            }
        }

        public void ReducePane()
        {
            lock ( stackTraces )
                stackTraces.Clear();
        }

        public override string ToString()
        {
            return string.Format( "Operations monitor [hitcount: {0}]", SortTemplate );
        }
    }

    internal sealed partial class ContextSet : MenuStack, System.IEquatable< ContextSet >
    {
        private readonly string name;

        public string ViewEmulator { get { return name; } }

        /// <summary>
        /// Hash and equality use only the name, so two instances with the same name count as one in
        /// MenuLayout; a null name hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return ViewEmulator == null ? 0 : ViewEmulator.GetHashCode();
        }

        public override bool Equals( object obj )
        {
            return Equals(obj as ContextSet);
        }

        public bool Equals(ContextSet other)
        {
            if ( ReferenceEquals( other, null ) )
                return false;
            if ( ReferenceEquals( other, this ) )
                return true;
            return other.ViewEmulator == ViewEmulator;
        }

        public override string ToString()
        {
            return base.ToString() + string.Format( "[\"{0}\"]", name );
        }
    }

    internal sealed class MenuLayout
    {
        MenuStack[] monitors = null;
        readonly object syncRoot = new object();

        /// <summary>
        /// Read without the lock; writers never change an array in place, so a reader sees either
        /// the old or the new set, or an empty sequence when none exist.
        /// </summary>
        public System.Collections.Generic.IEnumerable< MenuStack > SortClient
        {
            get
            {
                return monitors ?? System.Linq.Enumerable.Empty< MenuStack >();
            }
        }

        /// <summary>
        /// Matches by substring, not equality: with monitors named Render and RenderLoop, Render
        /// returns whichever comes first in the array.
        /// </summary>
        public MenuStack QuoteControl(string name)
        {
            return SortClient.OfType< ContextSet >().FirstOrDefault(monitor => monitor.ViewEmulator.Contains(name));
        }

        public bool JoinPage( string name )
        {
            var monitor = new ContextSet( name );

            lock ( syncRoot )
            {
                if ( monitors == null )
                {
                    monitors = new[] { monitor };
                    return true;
                }

                // A duplicate name is rejected with false; otherwise a new, longer array replaces
                // the old one.
                if ( monitors.Any( existing => existing.Equals( monitor ) ) )
                    return false;

                var list = monitors.ToList();
                list.Add( monitor );
                monitors = list.ToArray();
            }

            return true;
        }

        public bool FreeControl( string name )
        {
            ContextSet[] removed;

            lock ( syncRoot )
            {
                if ( monitors == null )
                    return false;

                // Every monitor whose name contains the text is removed, so Render removes both
                // Render and RenderLoop; an empty remainder sets monitors to null, and the method
                // returns false only when there were no monitors at all.
                removed = monitors.OfType<ContextSet>().Where(monitor => monitor.ViewEmulator.Contains(name)).ToArray();

                var except = monitors.Except( removed ).ToArray();
                monitors = except.Length > 0 ? except : null;
            }

            return true;
        }

        public void CleanComponent()
        {
            lock ( syncRoot )
            {
                monitors = null;
            }
        }
    }
}
