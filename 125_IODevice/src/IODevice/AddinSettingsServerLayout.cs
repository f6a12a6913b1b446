/*
 * Attribute that stores one DomainFactoryServerLayout value given at construction and exposes it
 * read-only through FormatSpecifier; AllowMultiple = false allows at most one per target.
 */
using System;

namespace PRIRORA.IODevice
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class AddinSettingsServerLayout : Attribute
    {
        readonly DomainFactoryServerLayout m_formatSpecifier;

        public AddinSettingsServerLayout( DomainFactoryServerLayout formatSpecifier )
        {
            m_formatSpecifier = formatSpecifier;
        }

        public DomainFactoryServerLayout FormatSpecifier
        {
            get
            {
                return m_formatSpecifier;
            }
        }
    }
}
