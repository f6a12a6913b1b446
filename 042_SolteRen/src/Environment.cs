using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace SolteRen
{
    /// <summary>
    /// Owns one native audio environment handle, released at most once on Dispose.
    /// </summary>
    public class Environment
        : IDisposable
    {
        private IntPtr m_id;

        /// <summary>
        /// Sets up the native audio environment; the id stays zero when that fails.
        /// </summary>
        public unsafe Environment()
        {
            aud_env* env = null;
            Module1.aud_env_setup( &env );
            m_id = new IntPtr( env );
        }

        #region IDisposable Support
        private unsafe void ReleaseEnvironment()
        {
            if ( m_id.ToPointer() != null )
            {
                Invalidate();
            }
        }
        #endregion

        [return: MarshalAs( UnmanagedType.U1 )]
        unsafe private bool Invalidate()
        {
            aud_env* env;
            IntPtr ID;

            // A zero id means the environment was already released; returning false keeps a
            // repeated call from releasing the handle again.
            env = (aud_env*)m_id.ToPointer();
            if ( env == null )
            {
                return false;
            }
            Module1.aud_env_release( env );
            // Clear the id right after release so the handle can never be passed to the library
            // again.
            ID = new IntPtr( 0 );
            m_id = ID;
            return true;
        }

        internal IntPtr Id { get => m_id; }

        #region IDisposable Support
        protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
        {
            if ( disposing )
            {
                ReleaseEnvironment();
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose( bool disposing ) above.
            Dispose( true );
            GC.SuppressFinalize( this );
        }
        #endregion
    }
}
