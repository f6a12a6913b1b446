/*
 * Attribute carrying one LedColourType fixed at construction; FileTokenServerLayout copies it onto
 * the resulting Colour when the attribute is present.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice
{
    public class DatabaseConverterServerLayout : System.Attribute
    {
        readonly LedColourType m_ledColour;

        public DatabaseConverterServerLayout( LedColourType ledColour )
        {
            m_ledColour = ledColour;
        }

        public LedColourType LedColour
        {
            get
            {
                return m_ledColour;
            }
        }
    }
}
