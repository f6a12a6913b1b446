/*
 * Builds, for an enum type, a dictionary from each member to a token carrying a factory and the
 * member's other attributes. Each enum field is read by reflection, and its token is built from
 * its custom attributes once and then cached per field, so later calls return the same token
 * objects. Once the dictionary exists, the shared converter may replace each token's factory
 * through the function info registered for the enum type, and because the tokens are cached, that
 * replacement stays on them for later calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Maps the members of enumeration types to the factories and behaviours declared by their attributes,
    /// caching the result per field.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DockingPaneCollectionServerLayout
    {
        #region Constants

        private readonly GroupConverterServerLayout converter;

        #endregion

        #region Fields

        private readonly Dictionary<FieldInfo, ProjectTokenServerLayout> tokens =
            new Dictionary<FieldInfo, ProjectTokenServerLayout>();

        #endregion

        #region Construction

        /// <summary>
        /// Constructs this instance with the specified <paramref name="converter"/>.
        /// </summary>
        /// <param name="converter">
        /// The converter.
        /// </param>
        [ImportingConstructor]
        public DockingPaneCollectionServerLayout([Import] GroupConverterServerLayout converter)
        {
            this.converter = converter;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the tokens of all members of the enumeration type <typeparamref name="TEnum"/>.
        /// </summary>
        public Dictionary<TEnum, ProjectTokenServerLayout> SearchPartition<TEnum>() where TEnum : struct
        {
            var type = typeof (TEnum);
            // Names and values are paired by position, which holds because Enum.GetNames and
            // Enum.GetValues list members in the same order; if two names share one value,
            // ToDictionary meets that value twice and throws.
            var result =
                Enum.GetNames(type)
                    .Select(type.GetField)
                    .Select(GetToken)
                    .Zip(Enum.GetValues(type).Cast<TEnum>(), CreatePair<TEnum>)
                    .ToDictionary(GetValue<TEnum>, GetBehaviour<TEnum>);

            // Runs after all tokens exist, so a factory named by the enum's function info
            // overrides one set from a field attribute.
            converter.QuoteReference(result);

            return result;
        }

        #endregion

        #region Private Methods

        private ProjectTokenServerLayout GetToken(FieldInfo field)
        {
            // The lock serializes lookup and insert, so concurrent callers build a field's token
            // at most once.
            lock (this.tokens)
            {
                if (this.tokens.ContainsKey(field))
                {
                    return this.tokens[field];
                }

                var token = BuildToken(field);

                this.tokens[field] = token;

                return token;
            }
        }

        private ProjectTokenServerLayout BuildToken(FieldInfo field)
        {
            FileTokenServerLayout factory = null;

            var factoryAttributes = field.GetCustomAttributes(typeof (FileContextServerLayout), false);
            if (factoryAttributes.Length > 0)
            {
                var attribute = (FileContextServerLayout) factoryAttributes[0];

                // Stays null when no factory of that type was imported.
                factory = converter.DisconnectAspect(attribute.FactoryType);
            }

            // Every attribute except the factory attribute becomes a behaviour, in the order
            // reflection returns them.
            var behaviours =
                field.GetCustomAttributes(false)
                    .Except(factoryAttributes)
                    .ToArray();

            return new ProjectTokenServerLayout { Factory = factory, Behaviours = behaviours };
        }

        private static DialogQueueServerLayout<ProjectTokenServerLayout, TEnum> CreatePair<TEnum>(
            ProjectTokenServerLayout token, TEnum value) where TEnum : struct
        {
            return new DialogQueueServerLayout<ProjectTokenServerLayout, TEnum>(token, value);
        }

        private static TEnum GetValue<TEnum>(
            DialogQueueServerLayout<ProjectTokenServerLayout, TEnum> pair) where TEnum : struct
        {
            return pair.value;
        }

        private static ProjectTokenServerLayout GetBehaviour<TEnum>(
            DialogQueueServerLayout<ProjectTokenServerLayout, TEnum> pair) where TEnum : struct
        {
            return pair.behaviour;
        }

        #endregion
    }
}
