/*
 * Adds an optional callback that runs after each response and receives the request typed as its
 * own subclass.
 */
using System;

namespace SolteRen
{
    public class RequestWithCallback<TCallbackType> : Request
    {
        private Action<TCallbackType> m_callback;

        public Action<TCallbackType> Callback { get => m_callback; set => m_callback = value; }

        protected override void ProcessResponseImpl()
        {
            var action = m_callback;
            if (action != null)
            {
                action((TCallbackType)((object)this));
            }
        }
    }
}
