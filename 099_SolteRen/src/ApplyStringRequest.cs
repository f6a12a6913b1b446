/*
 * Holds the text for a request along with a marshalled char copy of it, which native calls read
 * through StringChars. The constructor makes the copy once, and it lives inside a marshal_context
 * until Dispose releases it. After Dispose, String still returns the managed text, but StringChars
 * is null.
 */
using System;


namespace SolteRen
{
    namespace Routing
    {
        //-------------------------------------------------------------------------------------------

        public class ApplyStringRequest : SolteRen.RequestWithCallback<ApplyStringRequest>, IDisposable
        {
            private string m_string;
            /// <summary>
            /// Owns the memory behind m_stringChars. It is null once released, so a second release
            /// does nothing.
            /// </summary>
            private msclr.interop.marshal_context m_marshalContext;
            private unsafe sbyte* m_stringChars;

            public unsafe ApplyStringRequest(string str)
            {
                m_string = str;
                m_marshalContext = new msclr.interop.marshal_context();
                m_stringChars = m_marshalContext.marshal_as(str);
            }

            private unsafe void ReleaseMarshalContext()
            {
                msclr.interop.marshal_context t = m_marshalContext;
                if (t != null)
                {
                    // The pointer refers into the context's memory, so it is cleared before the
                    // context is disposed rather than left pointing at released memory.
                    m_stringChars = null;
                    t.Dispose();
                    m_marshalContext = null;
                }
            }

            public string String
            {
                get { return m_string; }
            }

            public unsafe sbyte* StringChars
            {
                get { return m_stringChars; }
            }

            protected virtual void Dispose(Boolean disposing)
            {
                if (disposing)
                {
                    ReleaseMarshalContext();
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        };

        //-------------------------------------------------------------------------------------------
    }
}
