using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Control
{
    /// <summary>
    /// Repository of pertinent data pertaining to parametric e.g. DUT renders
    /// </summary>
    public sealed class ParameterFactoryRepository
    {
        private readonly Dictionary<Type, ParameterFactory> factories;
        private readonly Dictionary<Type, ParameterFactoryLookup> lookups;

        private ParameterFactoryRepository()
        {
            factories = new Dictionary<Type, ParameterFactory>();
            lookups = new Dictionary<Type, ParameterFactoryLookup>();
        }

        /// <summary>
        /// Lazy gives a single thread-safe instance. The dictionaries themselves are not locked,
        /// however.
        /// </summary>
        private static readonly Lazy<ParameterFactoryRepository> instance =
            new Lazy<ParameterFactoryRepository>(() => new ParameterFactoryRepository());

        public static ParameterFactoryRepository Instance => instance.Value;

        /// <summary>
        /// Register a factory for a known Parameter type
        /// </summary>
        /// <param name="parameterFactory"><c>ParameterFactory</c> to register</param>
        public void RegisterParameterFactory(ParameterFactory parameterFactory)
        {
            PriroraAssert.Assert(parameterFactory != null);
            // Factories are keyed by runtime type, so a second factory of the same type throws
            // ArgumentException.
            factories.Add(parameterFactory.GetType(), parameterFactory);
        }

        /// <summary>
        /// Register a collection of <c>ParameterFactory</c>s.
        /// </summary>
        /// <param name="parameterFactories"><c>ParameterFactory</c> array to register</param>
        public void RegisterParameterFactories(params ParameterFactory[] parameterFactories)
        {
            parameterFactories.ForEach(RegisterParameterFactory);
        }

        /// <summary>
        /// Register a lookup service for DUT vector types
        /// </summary>
        /// <param name="parameterFactoryLookup">lookup to register that will resolve DUT vector names into <c>ParameterFactory</c> types</param>
        public void RegisterParameterFactoryLookup(ParameterFactoryLookup parameterFactoryLookup)
        {
            PriroraAssert.Assert(parameterFactoryLookup != null);
            // Only one lookup is allowed per enum type, and a duplicate throws.
            lookups.Add(parameterFactoryLookup.EnumType, parameterFactoryLookup);
        }

        /// <summary>
        /// Register a collection of DUT vector types
        /// </summary>
        /// <param name="parameterFactoryLookups">The collection</param>
        public void RegisterParameterFactoryLookups(params ParameterFactoryLookup[] parameterFactoryLookups)
        {
            // Registers each lookup in array order. A duplicate part-way through leaves the
            // earlier ones registered.
            parameterFactoryLookups.ForEach(RegisterParameterFactoryLookup);
        }

        /// <summary>
        /// DUT parameter factory resolver
        /// </summary>
        /// <param name="factoryType">Factory type identity i.e. <c>xxxParameterFactory</c></param>
        /// <returns><c>ParameterFactory</c> instance if found, else <c>null</c></returns>
        internal ParameterFactory GetFactory(Type factoryType)
        {
            ParameterFactory sFactory;
            if (!factories.TryGetValue(factoryType, out sFactory))
            {
                return null;
            }
            else
            {
                return sFactory;
            }
        }

        internal void ResolveFactories<TEnum>(Dictionary<TEnum, ParameterDriveInfo> e)
            where TEnum : struct
        {
            ParameterFactoryLookup enumLkup;

            // Nothing to do. The DUT vector does not have a factory lookup.
            if (!lookups.TryGetValue(typeof(TEnum), out enumLkup))
            {
                return;
            }

            // .. else: check extensions, and resolve as needed
            foreach (var parameterFactoryEx in e)
            {
                // The key is passed by its ToString name, so an enum value with no name becomes
                // its number and only matches through numeric parsing.
                var factoryType = enumLkup.GetFactoryType(parameterFactoryEx.Key.ToString());
                // Overrides the attribute-chosen factory only when the lookup names a type. An
                // unregistered type sets Factory to null.
                if (factoryType != null) parameterFactoryEx.Value.Factory = GetFactory(factoryType);
            }
        }
    }
}
