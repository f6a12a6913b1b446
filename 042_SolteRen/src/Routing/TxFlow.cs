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

        abstract protected TxChannel GetTxChannel(IntPtr handle);

        /// <summary>
        /// Always returns false.
        /// </summary>
        public override bool RefreshProperties()
        {
            // not implemented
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

        static private readonly string InterrogationErrorString = "TxFlow can not currently be interrogated";

    }
}
