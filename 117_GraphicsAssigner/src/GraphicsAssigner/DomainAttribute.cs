/*
 * An assigner function with no display that turns generic value input into a typed callback.
 * Subscribers attach through the queryCount event. Each GenericValueEventArgs input is cast to T
 * and passed to whatever handlers are attached at that moment.
 */
namespace GraphicsAssigner {
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;

    internal class DomainAttribute<T> : AssignerFunction {
        private Action<T> handler;

        /// <summary>
        /// The base receives the AssignerRegularity before the instance number, followed by the
        /// userdata, with switch units and monocolour LEDs.
        /// </summary>
        public DomainAttribute(string name, int instance, AssignerRegularity serialNo, int userdata) : base(name, serialNo, instance, userdata, DisplayAs.None, null, InputValidity.Required, OutputValidity.Required, DisplayUnits.Switch, LedColourType.Monocolour, true) {
        }

        /// <summary>
        /// Both accessors update the handler field with a compare-exchange loop. If another thread
        /// replaced the delegate between the read and the swap, the loop rebuilds from the new
        /// value, so concurrent subscribe and unsubscribe calls are not lost.
        /// </summary>
        public event Action<T> queryCount {
            add {
                Action<T> local0 = this.handler;
                Action<T> action;
                do {
                    action = local0;
                    Action<T> value2 = (Action<T>) Delegate.Combine(action, value);
                    local0 = Interlocked.CompareExchange<Action<T>>(ref this.handler, value2, action);
                } while (!ReferenceEquals(local0, action));
            }
            remove {
                Action<T> local0 = this.handler;
                Action<T> action;
                do {
                    action = local0;
                    Action<T> value2 = (Action<T>) Delegate.Remove(action, value);
                    local0 = Interlocked.CompareExchange<Action<T>>(ref this.handler, value2, action);
                } while (!ReferenceEquals(local0, action));
            }
        }

        protected override void Input(ValueEventArgs args) {
            GenericValueEventArgs args2 = args as GenericValueEventArgs;
            // The handler field is read once into a local, so a handler removed in between cannot make this throw.
            Action<T> local0 = this.handler;
            if ((args2 != null) && (local0 != null)) {
                // The cast goes through object, so it throws if Value does not hold a T. Inputs of
                // any other argument type are dropped.
                local0((T) (object) args2.Value);
            }
        }
    }
}
