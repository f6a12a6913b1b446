/*
 * Wraps a native browse channel, identified by a pointer-sized id, and keeps a map of Label
 * wrappers for its labels. Construction registers the instance in the static Instances registry
 * and fills the label map at once; RefreshLabels rebuilds that map later and reuses Label wrappers
 * already registered for the same native pointer. Access to m_id and m_labels in the public and
 * refresh members is serialized by m_lock. Invalidate cascades to the labels, deregisters the
 * channel and zeroes its id, after which Labels returns null, Reconfirm returns 5 and
 * RefreshLabels does nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace SolteRen.Browsing
{
    public class Channel : NetworkNode, IDisposable
    {
        /// <summary>
        /// Guards m_id and m_labels in Name, Labels, Reconfirm, Invalidate and RefreshLabels, so a
        /// refresh and an invalidation on one channel cannot interleave.
        /// </summary>
        private Object m_lock;

        private IntPtr m_id;

        /// <summary>
        /// Labels keyed by their native index; an index whose native label came back null is left
        /// out, so the keys can have gaps.
        /// </summary>
        private Dictionary<uint,Label> m_labels;

        internal Channel( IntPtr id )
        {
            m_lock = new Object();
            m_id = id;
            m_labels = new Dictionary<uint, Label>();

            // Registered under the native id before the first refresh; Invalidate later removes
            // this entry and throws if Deregister reports failure.
            Instances.Register( m_id, this );

            Refresh();
        }

        internal IntPtr Id { get => m_id; }

        /// <summary>
        /// A zero id marks an invalidated channel.
        /// </summary>
        private bool IdIsValid { get => m_id != IntPtr.Zero; }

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

        public override unsafe string Name { 
            get
            {
                string cn;

                lock ( m_lock )
                {
                    db_browse_channel* p = Module1.bhy( m_id );
                    // A null native channel yields an empty string rather than null.
                    if ( p == null )
                    {
                        return String.Empty;
                    }

                    // The native name is copied into a new managed string on every call; nothing
                    // is cached here, unlike Label.Name.
                    sbyte* n = Module1.db_browse_channel_get_canonical_name( p );
                    if ( n != null )
                    {
                        cn = new string( n );
                    }
                    else
                    {
                        cn = String.Empty;
                    }
                }

                return cn;
            }
        }

        public Label[] Labels { 
            get
            {
                Label[] r;
                lock ( m_lock)
                {
                    // An invalidated channel returns null, not an empty array, so callers must
                    // check before iterating.
                    if ( !IdIsValid )
                    {
                        return null;
                    }
                    // The array is filled under the lock, so a later refresh or invalidation does
                    // not change an array already returned.
                    r = new Label[m_labels.Count];
                    int f = 0;
                    foreach (Label l in m_labels.Values)
                    {
                        r[f++] = l;
                    }
                }
                return r;
            }
        }

        public override unsafe uint Reconfirm( [MarshalAs( UnmanagedType.U1 )] bool includeChildren )
        {
            uint repl;
            lock ( m_lock )
            {
                if ( IdIsValid )
                {
                    // The flag is passed as 1 or 0 and the native result is returned unchanged.
                    repl = Module1.db_browse_channel_reconfirm( Module1.bhy( m_id ), includeChildren ? 1u : 0u );
                }
                else
                {
                    // An invalidated channel returns 5 without calling native code.
                    return 5u;
                }
            }
            return repl;
        }

        internal override void Invalidate()
        {
            lock ( m_lock )
            {
                if ( IdIsValid )
                {
                    // Child labels are invalidated first, skipping any already invalidated, so a
                    // channel's labels go down with it.
                    foreach ( Label l in m_labels.Values )
                    {
                        if ( !l.IsInvalidated )
                        {
                            l.Invalidate();
                        }
                    }
                    m_labels.Clear();
                    // Deregistration must precede zeroing m_id because the registry entry is keyed
                    // by the current id; if it fails, the exception leaves m_id unchanged and the
                    // cleared label map stays empty.
                    if ( !Instances.Deregister( m_id ) )
                    {
                        throw new ApplicationException( "Channel ID has not been invalidated but instance deregistration failed." );
                    }
                    // A zero id marks the channel invalidated and turns later Invalidate and
                    // RefreshLabels calls into no-ops.
                    m_id = new IntPtr( 0 );
                }
            }
        }

        internal override void Refresh()
        {
            RefreshLabels();
        }

        internal unsafe void RefreshLabels()
        {
            lock ( m_lock )
            {
                if ( IdIsValid )
                {
                    // The map is rebuilt from scratch; labels the native channel no longer reports
                    // are dropped from it but not invalidated.
                    m_labels.Clear();
                    db_browse_channel* p = Module1.bhy( m_id );
                    int n = (int)Module1.db_browse_channel_get_num_labels( p );
                    int i;

                    // The native count is cast to int; a negative result skips the loop and leaves
                    // the map empty.
                    if ( 0 <= n )
                    {
                        for ( i = 0; i < n; i++ )
                        {
                            db_browse_label* l = Module1.db_browse_channel_label_at_index( p, (uint)i );
                            if ( l != null )
                            {
                                IntPtr d;
                                Label el;

                                d = new IntPtr( l );
                                // An existing wrapper for this pointer is reused, so a label seen
                                // in an earlier refresh keeps the same Label object; only unseen
                                // pointers get a new Label, which registers itself.
                                el = Label.Instances.Get( d );
                                if (el == null)
                                {
                                    el = new Label( d );
                                }
                                // Keyed by the index, so with three labels where index 1 is null
                                // the keys are 0 and 2.
                                m_labels[(uint)i] = el;
                            }
                        }
                    }
                }
            }
        }

        #region IDisposable Support
        private void ReleaseNode()
        {
            Invalidate();
        }
        protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
        {
            // Only the disposing path releases anything; Dispose(false) does nothing.
            if ( disposing )
            {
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
        /// One registry for all channels, mapping native ids to wrappers using IntPtr equality.
        /// </summary>
        internal static StaticAssociations<Channel> Instances = new StaticAssociations<Channel>( IntPtrEqualityComparer.Instance );
    }
}
