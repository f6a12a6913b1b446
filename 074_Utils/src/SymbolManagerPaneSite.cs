/*
 * Static on/off flag, starting enabled, whose event is raised with a null sender only when the
 * flag changes from true to false; setting the same value or re-enabling raises nothing.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public static class SymbolManagerPaneSite
    {
        static EventHandler<EventArgs>? handlers;

        static bool enabled = true;
        public static bool DetachMenu
        {
            get => enabled;
            set
            {
                if (value != enabled)
                {
                    enabled = value;
                    if (enabled == false)
                    {
                        handlers?.Invoke(null, new EventArgs());
                    }
                }
            }
        }

        public static event EventHandler<EventArgs>? childHandler
        {
            add
            {
                var h = handlers;
                EventHandler<EventArgs>? current;
                do
                {
                    current = h;
                    var value2 = (EventHandler<EventArgs>?) Delegate.Combine(current, value);
                    // The swap succeeds only if handlers still equals the list read earlier; if
                    // another thread changed it meanwhile, the loop recombines from the new list
                    // so no subscription is lost.
                    h = System.Threading.Interlocked.CompareExchange(ref handlers, value2, current);
                } while (h != current);
            }
            remove
            {
                var h = handlers;
                EventHandler<EventArgs>? current;
                do
                {
                    current = h;
                    var value2 = (EventHandler<EventArgs>?) Delegate.Remove(current, value);
                    h = System.Threading.Interlocked.CompareExchange(ref handlers, value2, current);
                } while (h != current);
            }
        }
    }
}
