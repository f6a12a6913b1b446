using System;
using Microsoft.Win32.SafeHandles;


namespace SolteRen
{
    /// <summary>
    /// Control request base class that allows a callback to be fired to the Dante Device Facade or the host application when the request is processed.
    /// </summary>
    public class RequestWithCallback<TCallbackType> : Request
    {
        public Action<TCallbackType> Callback
        {
            get
            {
                return m_callback;
            }
            set
            {
                m_callback = value;
            }
        }


        protected override void ProcessResponseImpl()
        {
            // Copies the delegate to a local first, so a concurrent change to Callback cannot
            // cause a call through null after the check.
            Action<TCallbackType> callback = m_callback;
            if (callback != null)
            {
                // The cast assumes TCallbackType is the derived type itself, as in BlankRequest.
                // Any other type argument throws InvalidCastException here.
                callback((TCallbackType) (object) this);
            }
        }


        private Action<TCallbackType> m_callback;
    }
}
