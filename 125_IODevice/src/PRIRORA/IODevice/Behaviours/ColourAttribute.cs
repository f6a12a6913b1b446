using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.Behaviours
{
    /// <summary>
    /// Specifies the colour that should be used to show the states of a meter whose parameter
    /// is attributed with this metadata.
    /// </summary>
    public class ColourAttribute : Attribute
    {
        /// <summary>
        /// Stored once at construction; attribute instances are read-only metadata, so the colour
        /// cannot change afterwards.
        /// </summary>
        private readonly LedColourType m_ledColour;
        
        /// <summary>
        /// Create a new instance for a specific LED colour.
        /// </summary>
        /// <param name="ledColour">The colour of the meter LEDs.</param>
        public ColourAttribute( LedColourType ledColour )
        {
            m_ledColour = ledColour;
        }

        /// <summary>
        /// Get the colour that should be used when indicating multiple LED states on the associated meter.
        /// </summary>
        public LedColourType LedColour
        {
            get
            {
                // Returns the colour exactly as supplied to the constructor, with no validation or
                // default applied here.
                return m_ledColour;
            }
        }
    }
}
