using System;
using System.Linq;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.IODevice.Parameter;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Control
{
    /// <summary>
    /// Utility class which builds parameter ranges based on the attributes of a driver's expected
    /// parameters.
    /// </summary>
    public sealed class ParameterRangeBuilder
    {
        /// <summary>
        /// Loaded profile of all available parameters
        /// </summary>
        readonly ParameterDriveInfoProvider m_parameterProfiler;

        // Private constructor
        ParameterRangeBuilder()
        {
            // The profiler is built once, inside the lazily created singleton, so every call to
            // BuildParameters shares the same loaded profile.
            m_parameterProfiler = new ParameterDriveInfoProvider();
        }
        /// <summary>
        /// Only one instance of this class needs to exist
        /// </summary>
        static readonly Lazy<ParameterRangeBuilder> s_instance = new Lazy<ParameterRangeBuilder>(() => new ParameterRangeBuilder());

        /// <summary>
        /// Singleton instance of this class.
        /// </summary>
        public static ParameterRangeBuilder Instance
        {
            get
            {
                // Lazy<T> with its default mode is thread-safe, so concurrent first calls still
                // create only one builder.
                return s_instance.Value;
            }
        }

        /// <summary>
        /// Build device parameters for the supplied host and parameter enumeration, using the
        /// profile loaded for each member of the enumeration.
        /// </summary>
        /// <typeparam name="TEnum">Enumeration type</typeparam>
        /// <param name="host">Host that will manage the parameters and their prefixes/suffixes</param>
        /// <returns>Collection of enumerated parameters corresponding to the enumeration parameteres.</returns>
        public EnumeratedParametersCollection<TEnum> BuildParameters<TEnum>( IHostsDeviceParameters host ) where TEnum : struct
        {
            PriroraAssert.Assert( host != null );

            if ( m_parameterProfiler == null )
            {
                throw new InvalidOperationException( "Parameter profiler is unavailable" );
            }

            // Creates a device parameter for every profiled enum member, keyed by the member itself

            Type type = typeof( TEnum );
            PriroraAssert.Assert( type.IsEnum );
            // The enum's full type name plus a dot prefixes each member name, so parameters from
            // different enums with the same member name get distinct names.
            string assemblyTypeName = type + ".";
            
            // Delegate to create parameters.
            Func<TEnum, ParameterDriveInfo, DeviceParameter> profiler = ( param, profileData ) =>
            {
                // A profile without a factory yields a null entry rather than an exception, so
                // callers must allow null parameters in the collection.
                if ( profileData.Factory == null )
                {
                    return null;
                }

                // The context is built per member so each parameter carries its own name while
                // sharing the same host.
                ParameterContext context = new ParameterContext
                {
                    Host = host,
                    Name = assemblyTypeName + param.ToString()
                };

                // Apply any additional behaviours that were supplied in the attributes.
                DeviceParameter profilable = profileData.Factory.Create( context, ( object[] )profileData.Behaviours.Clone() );

                return profilable;
            };

            // The dictionary is keyed by enum member; a duplicate key from the profiler would make
            // ToDictionary throw ArgumentException.
            return new EnumeratedParametersCollection<TEnum>( m_parameterProfiler.GetDriveInfos<TEnum>().ToDictionary( kvp => kvp.Key, kvp => profiler( kvp.Key, kvp.Value ) ) );
        }
    }
}
