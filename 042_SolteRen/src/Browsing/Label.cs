/*
 * Wraps a native browse label, registered in a static registry keyed by its native pointer, and
 * caches its name in m_name. Construction registers the instance and refreshes the name; later
 * Refresh calls reread the native name and call OnNameChanged only when it differs from the cached
 * one. Invalidate deregisters the label and zeroes its id; Channel.Invalidate calls it for each
 * not yet invalidated label of a channel being invalidated.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace SolteRen.Browsing
{
    public class Label : NetworkNode, IDisposable
    {
        private Object m_lock;

        private IntPtr m_id;

        private string m_name;

        internal Label( IntPtr id )
        {
            m_lock = new Object();
            m_id = id;
            // Starts empty, so the first refresh calls OnNameChanged only if the native name is
            // non-empty.
            m_name = String.Empty;

            Instances.Register( m_id, this );

            Refresh();
        }

        internal IntPtr Id { get => m_id; }

        /// <summary>
        /// A zero id marks an invalidated label.
        /// </summary>
        private bool IdIsValid { get => m_id != IntPtr.Zero; }

        internal override unsafe void Invalidate()
        {
            lock ( m_lock )
            {
                // Validity here is decided by Module1.bia returning non-null rather than by
                // IdIsValid; when it returns null nothing is deregistered and the id is kept.
                if ( Module1.bia( m_id ) != null)
                {
                    if ( !Instances.Deregister( m_id ) )
                    {
                        throw new ApplicationException( "Label ID has not been invalidated but instance deregistration failed." );
                    }
                    // Zeroed after deregistration so IsInvalidated reports true.
                    m_id = new IntPtr( 0 );
                }
            }
        }

        public override bool IsInvalidated
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                lock ( m_lock )
                {
                    return !IdIsValid;
                }
            }
        }

        /// <summary>
        /// Returns the name cached by the last refresh, without native calls or the lock.
        /// </summary>
        public override string Name { get => m_name; }

        public override unsafe uint Reconfirm( [MarshalAs( UnmanagedType.U1 )] bool includeChildren )
        {
            lock ( m_lock )
            {
                db_browse_label* p = Module1.bia( m_id );
                if ( p == null )
                {
                    // Returns 5 without calling native code when Module1.bia gives null.
                    return 5u;
                }
                return Module1.db_browse_label_reconfirm( p );
            }
        }

        internal override void Refresh()
        {
            RefreshName();
        }

        private unsafe void RefreshName()
        {
            string name;

            db_browse_label* p;

            p = Module1.bia( m_id );
            if ( p != null )
            {
                sbyte* n;

                n = Module1.db_browse_label_get_name( p );
                if ( n != null )
                {
                    name = new string( n );
                }
                else
                {
                    name = String.Empty;
                }

                // For example, a cached empty name and native name x sets m_name to x and calls
                // OnNameChanged; a second refresh still reading x does neither.
                if ( name != Name )
                {
                    m_name = name;

                    OnNameChanged();
                }
            }
        }

        /// <summary>
        /// Empty hook for subclasses, called after m_name is updated; it can run during
        /// construction when the first name is non-empty.
        /// </summary>
        protected virtual void OnNameChanged()
        {
        }

        #region IDisposable Support
        private void ReleaseNode()
        {
            Invalidate();
        }

        protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
        {
            if ( disposing )
            {
                // Only the disposing path invalidates; Dispose(false) does nothing.
                ReleaseNode();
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

        /// <summary>
        /// Shared registry that Channel.RefreshLabels queries to reuse existing wrappers for a
        /// native pointer.
        /// </summary>
        internal static StaticAssociations<Label> Instances = new StaticAssociations<Label>( IntPtrEqualityComparer.Instance );
    }
}
