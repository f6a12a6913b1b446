/*
 * Base for DSP core output slots. Each AttachContext run finishes the base work first and then
 * fires nameHandle, which ReferenceToken turns into a routing config change.
 */
#region

using System;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;

#endregion

namespace DspIO
{
    // Outputs from the DSP core.
    public abstract class StoreHelper : AssemblyInfo
    {
        protected StoreHelper(int uid)
            : base(uid)
        {
        }

        protected override void AttachContext()
        {
            base.AttachContext();
            ChangeMethod();
        }

        public abstract int CloseConfig { get; }
        public abstract int DisableNode { get; }

        // signal legs need to observe changes of the corresponding DSP output slot
        public event EventHandler nameHandle;

        /// <summary>
        /// Raised only after the base AttachContext has run, so subscribers see the state that the
        /// base update produced.
        /// </summary>
        protected virtual void ChangeMethod()
        {
            EventHandler eventHandler = nameHandle;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        public override string ToString()
        {
            var format = string.Format("CoreInput [UID: {0}] ", UnregisterProcess);
            // When Exit is false, the connection index and the output slot are left out of the
            // text.
            if (Exit == false)
                return format + "[DISCONNECTED]";
            return format + string.Format("[conn idx: {0}] [out slot {1}]", ToggleConnection, CloseConfig);
        }
    }
}
