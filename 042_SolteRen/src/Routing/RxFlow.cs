using System;
using System.Runtime.InteropServices;

namespace SolteRen.Routing
{

    /// <summary>
    /// A Flow (Dante pipe) that registers incoming sound.
    /// Often, one is a microphone.
    /// </summary>
    public abstract partial class RxFlow : Flow, IDisposable
    {
        /// <summary>
        /// not implemented
        /// </summary>
        public override bool RefreshProperties()
        {
            return false;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool solteRenDisposing)
        {

            // References are released only during explicit disposal, never from a finalizer path.
            if (solteRenDisposing)
            {

                this.ReleaseReference();

            }
        }

        /// <summary>
        /// IDisposable
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        static private readonly string InterrogationErrorString = "RxFlow can not currently be interrogated";

    }
}
