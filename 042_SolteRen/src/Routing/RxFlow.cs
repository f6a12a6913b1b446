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
        protected RxFlow(IntPtr id)
            : base(id)
        {
        }

        /// <summary>
        /// not implemented
        /// </summary>
        public override bool RefreshProperties()
        {
            return false;
        }

        /// <summary>
        /// Releases this object's reference to the native flow; its id is then invalid.
        /// </summary>
        private unsafe void ReleaseReference()
        {
            dr_handle* handle = (dr_handle*)GetId().ToPointer();
            if (handle != null)
            {
                Module1.dr_rxflow_release(&handle);
                ProcessIdInvalidated();
            }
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
