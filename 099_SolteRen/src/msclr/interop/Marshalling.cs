using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr.interop
{
    class context_node_base
    {
        public static bool _Needs_Context = true;
    }

    /// <summary>
    /// Owns a native buffer and releases it through Module1.FreeMemory whether disposed
    /// explicitly or finalized.
    /// </summary>
    unsafe class NativeHandleHolder : context_node_base, IDisposable
    {
        sbyte* _ptr;

        /// <summary>
        /// Converts a managed string to an unmanaged narrow-character string owned by this instance.
        /// </summary>
        /// <param name="_from_object">The object being converted to an unmanaged string</param>
        public NativeHandleHolder(sbyte** _to_object, string _from_object)
        {
            // A null string gives a null pointer, which FreeMemory accepts.
            _ptr = (sbyte*)Marshal.StringToHGlobalAnsi(_from_object).ToPointer();
            *_to_object = _ptr;
        }

        /// <summary>
        /// Clean up unmanaged resources.
        /// </summary>
        void Destroy()
        {
            Module1.FreeMemory((void*)_ptr);
            // Keeps this instance reachable until the native free has returned, so the finalizer
            // cannot run concurrently with it.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Allow clean up of unmanaged resources even if destructor is not called.
        /// </summary>
        void ReleaseUnmanaged()
        {
            Module1.FreeMemory((void*)_ptr);
            GC.KeepAlive(this);
        }

        ~NativeHandleHolder()
        {
            Dispose(false);
        }

        #region IDisposable Members

        /// <summary>
        /// Clean up unmanaged resources held by instances of this type.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool A_0)
        {
            // Both branches free the same pointer; Dispose(true) runs the finalizer path's work
            // too, and SuppressFinalize stops a second free.
            if (A_0)
                Destroy();
            else
                ReleaseUnmanaged();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    /// <summary>
    /// Holds an HGlobal copy of a managed string and writes its address into the caller's char
    /// pointer; the caller's pointer is valid only until this instance is disposed.
    /// </summary>
    class UnmanagedString : context_node_base, IDisposable
    {
        IntPtr _ip;

        /// <summary>
        /// Converts a managed string to an unmanaged wide-character string owned by this instance.
        /// </summary>
        /// <param name="_from_object">The object being converted to an unmanaged string</param>
        public unsafe UnmanagedString(char** _to_object, string _from_object)
        {
            // StringToHGlobalUni returns IntPtr.Zero for a null string, so the caller's pointer
            // becomes null and nothing is freed later.
            IntPtr _intermediate_ptr = Marshal.StringToHGlobalUni(_from_object);
            _ip = _intermediate_ptr;
            *_to_object = (char*)(void*)_ip;
        }

        /// <summary>
        /// Clean up unmanaged resources.
        /// </summary>
        void Destroy()
        {
            ReleaseUnmanaged();
        }

        /// <summary>
        /// Allow clean up of unmanaged resources even if destructor is not called.
        /// </summary>
        void ReleaseUnmanaged()
        {
            // Guards against freeing a null pointer when the source string was null.
            if (_ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_ip);
            }
        }

        ~UnmanagedString()
        {
            Dispose(false);
        }

        #region IDisposable Members

        /// <summary>
        /// Clean up unmanaged resources held by instances of this type.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool A_0)
        {
            if (A_0)
                ReleaseUnmanaged();
            else
                ReleaseUnmanaged();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    class marshal_context : IDisposable
    {
        internal readonly System.Collections.Generic.LinkedList<Object> _clean_up_list;

        public marshal_context()
        {
            _clean_up_list = new System.Collections.Generic.LinkedList<Object>();
        }

        /// <summary>
        /// Disposes every IDisposable in the cleanup list in insertion order; entries that are not
        /// IDisposable are skipped, and an empty list does nothing.
        /// </summary>
        void Free_entries()
        {
            System.Collections.Generic.LinkedList<Object>.Enumerator _enum_entries = _clean_up_list.GetEnumerator();
            if (_enum_entries.MoveNext())
            {
                do
                {
                    IDisposable _disposable_instance = _enum_entries.Current as IDisposable;
                    if (_disposable_instance != null)
                    {
                        _disposable_instance.Dispose();
                    }
                }
                while (_enum_entries.MoveNext());
            }

        }

        /// <summary>
        /// A native copy of the string that this context owns until it is disposed.
        /// </summary>
        public unsafe sbyte* marshal_as(string _from_object)
        {
            sbyte* _to_object;
            _clean_up_list.AddLast(new NativeHandleHolder(&_to_object, _from_object));
            return _to_object;
        }

        #region IDisposable Members

        /// <summary>
        /// Clean up unmanaged resources held by instances of this type.
        /// </summary>
        protected virtual void Dispose(bool A_0)
        {
            // There is no finalizer, so entries are freed only by an explicit Dispose.
            if (A_0)
                Free_entries();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        public class CleanUpSentinel
        {
        }

        public class ReservedSlot
        {
        }
    }
}
