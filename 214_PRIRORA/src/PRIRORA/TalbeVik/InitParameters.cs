/*
 * A named bag of typed values handed to every init step. AddParameter wraps each value in a
 * FileSystem.ValueHolder<T> and overwrites any earlier value with the same name. TryGetParameter
 * unwraps a value as the requested type: a missing name gives false and the default value, while
 * an InvalidCastException from the holder is rethrown naming the parameter, its stored type and
 * the requested type. Print writes one line per parameter with its name, type and text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using PRIRORA.TalbeVik;

namespace PRIRORA.TalbeVik
{
    public class InitParameters
    {
        private readonly Dictionary<string, FileSystem.IValueHolder> parameters =
            new Dictionary<string, FileSystem.IValueHolder>();

        public InitParameters()
        {
        }

        public void AddParameter<T>(string name, T parameter)
        {
            this.parameters[name] = new FileSystem.ValueHolder<T>(parameter);
        }

        public bool TryGetParameter<T>(string name, out T value)
        {
            FileSystem.IValueHolder storedParameter;

            if (this.parameters.TryGetValue(name, out storedParameter))
            {
                try
                {
                    value = storedParameter.GetValue<T>();
                    return true;
                }
                catch (InvalidCastException)
                {
                    throw new InvalidCastException(string.Format(CultureInfo.InvariantCulture, "Cannot get parameter {0} of type {1} as type {2}", name, storedParameter.GetValueType(), typeof(T)));
                }
            }

            value = default(T);
            return false;
        }

        public void Print(StringBuilder stringBuilder)
        {
            foreach (var entry in parameters)
            {
                stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}: ({1}) {2}", entry.Key, entry.Value.GetValueType(), entry.Value.GetValueText()).AppendLine();
            }
        }
    }
}
