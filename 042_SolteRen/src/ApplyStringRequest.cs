/*
 * Request that carries a managed string next to a raw signed-byte pointer to character data, both
 * read-only, and inherits its callback handling from the generic base.
 */
using System;

using msclr.interop;

namespace SolteRen
{
    public class ApplyStringRequest : RequestWithCallback<ApplyStringRequest>
    {
        public string String
        {
            get
            {
                return m_string;
            }
        }

        public unsafe sbyte* StringChars
        {
            get
            {
                return m_stringChars;
            }
        }

        private string m_string;
        private marshal_context m_marshalContext;
        /// <summary>
        /// Unmanaged pointer, so callers must be in an unsafe context to read it through
        /// StringChars.
        /// </summary>
        private unsafe sbyte* m_stringChars;
    }
}
