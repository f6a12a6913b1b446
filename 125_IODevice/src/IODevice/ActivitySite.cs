/*
 * Attribute that holds one ToolbarInfo value, given to its constructor and read back through
 * FormatSpecifier; a target can carry it at most once.
 */
using System;

namespace PRIRORA.IODevice
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class ActivitySite : Attribute
    {
        private readonly ToolbarInfo m_formatSpecifier;
        public ActivitySite(ToolbarInfo formatSpecifier)
        {
            m_formatSpecifier = formatSpecifier;
        }

        public ToolbarInfo FormatSpecifier { get { return m_formatSpecifier; } }
    }
}
