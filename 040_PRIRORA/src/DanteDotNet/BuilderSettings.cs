using System;

namespace PRIRORA.DanteDotNet
{
    /// <summary>
    /// Pairs an action with the state it runs against.
    /// </summary>
    internal sealed class BuilderSettings : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the BuilderSettings class with the specified action and state.
        /// </summary>
        public BuilderSettings(Action action, Object context)
        {
            this.Action = action;
            this.Context = context;
        }

        public Action Action { get; private set; }

        public Object Context { get; private set; }

        /// <summary>
        /// Releases all resources used by the current
        /// instance of the <see cref="BuilderSettings"/> class.
        /// </summary>
        public void   Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Clears both references so the action's target and the state can be collected; repeated
        /// calls are harmless, after which both properties read null.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                Action = null;
                Context = null;
            }
        }
    }
}
