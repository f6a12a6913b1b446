/*
 * Abstract base for a device channel. Subclasses such as RxChannel answer name, formats, mute,
 * staleness and native id, while the base stores only a caller-assigned Index.
 */
using System;

namespace SolteRen
{
    namespace Routing
    {
        //-------------------------------------------------------------------------------------------

        /// <summary>Base class for a channel on a device.</summary>
        public abstract class Channel
        {
            private int m_index;

            public Channel()
            {
            }

            public abstract string Name
            {
                get;
            }

            /// <summary>
            /// Formats comes back as a boxed ValueType, so callers must cast it to the concrete
            /// struct type the subclass returns.
            /// </summary>
            public abstract System.ValueType Formats
            {
                get;
            }

            public abstract bool MuteStatus
            {
                get;
            }

            public abstract void RefreshProperties();

            public abstract string ToVerboseString();

            public abstract string DebugName
            {
                get;
            }

            internal abstract bool Invalidated
            {
                get;
            }

            internal abstract ushort DanteId
            {
                get;
            }

            internal abstract bool IsStale
            {
                get;
            }

            internal abstract void MarkChannelAsStale();

            /// <summary>
            /// A plain stored number with no check and no link to the native channel id; it stays 0
            /// until someone sets it.
            /// </summary>
            public int Index
            {
                get { return m_index; }
                set { m_index = value; }
            }
        };

        //-------------------------------------------------------------------------------------------
    }
}
