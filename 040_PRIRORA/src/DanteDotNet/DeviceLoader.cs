/*
 * Holds an Action and a context object, and Dispose drops both references by setting them to null.
 */
namespace PRIRORA.DanteDotNet
{
    using System;

    internal sealed class DeviceLoader : IDisposable
    {
        public DeviceLoader(Action action, object context)
        {
            this.Action = action;
            this.Context = context;
        }

        public Action Action { get; private set; }
        public object Context { get; private set; }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Only the disposing path clears state; calling Dispose again just reassigns null and has
        /// no other effect.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Action = null;
                this.Context = null;
            }
        }
    }
}
