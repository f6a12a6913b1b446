using System;

namespace PRIRORA.IODevice.Behaviours
{
    /// <summary>
    /// Specifies the name of a parameter enumeration's member when utilized in a serial communications protocol
    /// </summary>
    /// <remarks>
    ///     This attribute must be added to member of any <see cref="IHostsDeviceProtocol"/> implementer to guarantee compatibilty with Host Connect.
    /// 
    ///     The serial parameter name attirbute assists the code sent to the hardware to change the environment's
    ///     <see cref="Dictionary{K,V}"/> which gets passed to Environment.DoWork(Dictionary{K,V}).
    /// 
    ///     A host class will implement the interface <see cref="IFramedDeviceIO"/> with an enuemration.  Each
    ///     parameter in the enumeration has an attribute <see cref="SerialParameterName"/>.  These parameters
    ///     are enumerated when Host Connect needs to send the hardware new parameters.
    /// 
    ///     In this code extract from a hypothetical host driver...
    /// 
    ///     <code>
    ///         enum EnumeratedProfilables
    ///         {
    ///             [SerialParameterName( "LED" )]
    ///             LED,
    ///             [SerialParameterName( "SamRate" )]
    ///             SampleRate
    ///         };
    /// 
    ///         // Send our meters over to the host driver for its internal housekeeping.
    ///         EnumeratedProfilableCollection&lt;Profilables&gt; ourMeterCollection =
    ///             new EnumeratedProfilableCollection&lt;Profilables&gt;( builder.BuildProfilables&lt;Profilables&gt;( this ) );
    ///         this.ProfilableCollections = new Collection&lt;EnumeratedProfilableCollection&lt;Profilables&gt;&gt; { ourMeterCollection };
    ///     </code>
    /// 
    ///     will result in environment dictionary with two entires: "LED" and "SamRate"
    /// </remarks>
    [AttributeUsage( AttributeTargets.All, AllowMultiple = false )]
    public class SerialParameterNameAttribute : Attribute
    {
        // The name of the parameter.
        private readonly string m_parameterName;
        /// <summary>
        /// Decides whether GetParameterName prefixes the index; fixed at construction.
        /// </summary>
        private readonly bool m_isIndexed;

        /// <summary>
        /// Create a new instance specifying the title of the parameter when used over the serial
        /// protocol.
        /// </summary>
        /// <param name="parameterName">The name of the parameter.</param>
        public SerialParameterNameAttribute( string parameterName, bool isIndexed = false)
        {
            m_parameterName = parameterName;
            // Defaults to false, so existing single-argument usages keep returning the plain name.
            m_isIndexed = isIndexed;
        }

        /// <summary>
        /// Gets the full name of the parameter when used over the serial protocol.
        /// </summary>
        public string GetParameterName( int index = 0 )
        {
            // For non-indexed names the index argument is ignored entirely, so any value gives the
            // same result.
            if ( !m_isIndexed )
            {
                // No index - return plain name:
                return m_parameterName;
            }
            // Include index in the returned name:
            return string.Format( "{0} {1}", index, m_parameterName );
        }
    }
}
