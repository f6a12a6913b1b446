/*
 * Attribute holding one title string fixed at construction; AllowMultiple = true lets a target
 * carry several, each with its own title.
 */
using System;

namespace PRIRORA.IODevice
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ReferenceOptionsServerLayout : Attribute
    {
        readonly string m_title;

        public ReferenceOptionsServerLayout( string title )
        {
            m_title = title;
        }

        public string Title
        {
            get
            {
                return m_title;
            }
        }
    }
}
