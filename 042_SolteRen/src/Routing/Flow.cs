using System;

namespace SolteRen.Routing
{
    /// <summary>
    /// What entities have to be routable: TX and RX
    /// </summary>
    public abstract class Flow
    {

        /// <summary>
        /// id of this entity, somewhat the handle in the Dante Host
        /// </summary>
        public IntPtr GetId()
        {
            // Returns zero once ProcessIdInvalidated has run; callers must check for zero before
            // passing the id to native code.
            return m_id;
        }

        /// <summary>
        /// name of this entity in the dante domain
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Dante id of this flow
        /// </summary>
        internal abstract ushort DanteId
        {
            get;
        }

        /// <summary>
        /// refreshes this Flow attributes. Must not be called directly.
        /// Shortcut function for DataManagerCallbackCollection.RefreshProperties
        /// </summary>
        abstract public bool RefreshProperties();

        /// <summary>
        /// internal use for pinvoke
        /// </summary>
        protected void ProcessIdInvalidated()
        {
            // Marks the native handle as gone while the managed object remains usable.
            this.m_id = new IntPtr(0);
        }

        /// <summary>
        /// internal use, should not be necessary if chars are marshalled as UNICODE
        /// </summary>
        protected unsafe void SetName(sbyte* chars)
        {
            // Reads a null-terminated 8-bit string decoded with the system default code page, so
            // the pointer must not be null.
            this.m_name = new string(chars);
        }

        /// <summary>
        /// Does not set Name; subclasses must call SetName after construction.
        /// </summary>
        protected Flow(IntPtr id)
        {
            this.m_id = id;
        }

        private IntPtr m_id = IntPtr.Zero;

        /// <summary>
        /// name of flow, ascii
        /// </summary>
        private string m_name = null;

        /// <summary>
        /// returns format, bit-depth and sample rate of this flow
        /// </summary>
        abstract public Format GetFormat();

    }

}
