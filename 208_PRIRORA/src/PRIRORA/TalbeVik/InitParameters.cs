using System;
using System.Collections.Generic;
using System.Text;
using RalneRen.AppInit;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    ///     InitParameters used to pass generic type data to the init sequence.
    /// </summary>
    public class InitParameters
    {
        [NotNull] private readonly Dictionary<string, IInitParameter> dictionary = new Dictionary<string, IInitParameter>();

        /// <summary>
        ///     Constructor.
        /// </summary>
        public InitParameters
        (
        )
        {
        }

        /// <summary>
        ///     Method to add a parameter.
        /// </summary>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="parameter">Parameter.</param>
        /// <typeparam name="T">Type of the parameter.</typeparam>
        public void AddParameter<T>([NotNull] string name, T parameter)
        {
            // The indexer replaces any existing entry of the same name, so the last value added
            // wins and no duplicate error is raised.
            dictionary[name] = new InitParameter<T>(parameter);
        }

        /// <summary>
        ///     Tries to get a parameter.
        /// </summary>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="value">Returned value.</param>
        /// <typeparam name="T">Type of the parameter.</typeparam>
        /// <returns></returns>
        public bool TryGetParameter<T>([NotNull] string name, out T value)
        {
            IInitParameter initParameter;
            // A missing name returns false with default(T). A name that is present but holds the
            // wrong type throws instead of returning false.
            if (dictionary.TryGetValue(name, out initParameter))
                try
                {
                    value = initParameter.GetValue<T>();
                    return true;
                }
                catch (InvalidCastException)
                {
                    // The exception is rethrown with the parameter name and both types, because
                    // the inner message does not say which parameter failed.
                    throw new InvalidCastException("Cannot get parameter " + name + " of type " + initParameter.GetValueType() +
                                                   " as type " + typeof (T));
                }
            value = default (T);
            return false;
        }

        /// <summary>
        ///     Print out the InitParameters.
        /// </summary>
        public void Print(StringBuilder stringBuilder)
        {
            // Dictionary order is not guaranteed, so the printed order of parameters may differ
            // from the order they were added.
            foreach (KeyValuePair<string, IInitParameter> pair in dictionary)
                stringBuilder.AppendFormat("{0}: ({1}) {2}", pair.Key, pair.Value.GetValueType(), pair.Value.GetValueString()).AppendLine();
        }
    }
}
