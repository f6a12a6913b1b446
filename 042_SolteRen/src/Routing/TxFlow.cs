using System;
using System.Runtime.InteropServices;

namespace SolteRen.Routing
{

    /// <summary>
    /// This is a flow (Dante Pipe) that sends out sound. 
    /// Often, it is a speaker.
    /// </summary>
    public abstract partial class TxFlow : Flow, IDisposable
    {
        protected TxFlow(IntPtr id)
            : base(id)
        {
        }


        abstract protected TxChannel GetTxChannel(IntPtr handle);

        /// <summary>
        /// Always returns false.
        /// </summary>
        public override bool RefreshProperties()
        {
            // not implemented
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
                Module1.dr_txflow_release(&handle);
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

        static private readonly string InterrogationErrorString = "TxFlow can not currently be interrogated";

    }
}
