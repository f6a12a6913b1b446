/*
 * Builds the naming choices offered for a device or for a set of inputs or outputs. Each method
 * yields a "Default" scheme followed by one scheme per entry in rangeStarts, five in total, and
 * each scheme carries a command whose delegate renames things when it runs. Device schemes set one
 * name to a range title. Range schemes either restore default names or number the items one after
 * another from the range start.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.ViewModel.IO.Device;

using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.ViewModel.IO
{
    public static class StandardNamingSchemes
    {
        /// <summary>
        /// Maps each range title to the first number used when items are numbered for that range.
        /// </summary>
        private static readonly Dictionary<string, int> rangeStarts = new Dictionary<string, int>
        {
            {"1-32", 1 },
            {"33-64", 33 },
            {"65-96", 65 },
            {"97-128", 97 },
        };

        public static IEnumerable<NamingScheme> BuildAllForDevice(DeviceViewModelBase device, string prefix = "")
        {
            yield return new NamingScheme
            {
                Title = "Default",
                Apply = new AttachedCommandBehavior.SimpleCommand
                {
                    ExecuteDelegate = (parameter) => device.Name.Value = device.Name.DefaultValue
                }
            };

            // A non-empty prefix gets one trailing space, so "Rack" gives titles such as "Rack
            // 1-32" and an empty or null prefix gives just "1-32". Last() is only reached once the
            // prefix is known to be non-empty.
            if (string.IsNullOrEmpty(prefix))
                prefix = string.Empty;
            else if (prefix.Last() != ' ')
                prefix += ' ';

            foreach (var keyValue in rangeStarts)
            {
                // title is a new local on each pass, so each command's delegate keeps its own
                // range title.
                var context = keyValue;
                var title = prefix + context.Key;
                yield return new NamingScheme
                {
                    Title = title,
                    Apply = new AttachedCommandBehavior.SimpleCommand
                    {
                        ExecuteDelegate = (parameter) => device.Name.Value = title
                    }
                };
            }
        }

        public static IEnumerable<NamingScheme> BuildAllForInputRange(IEnumerable<IIo> inputs)
        {
            return BuildRangeSchemes(inputs, "Inputs ");
        }

        public static IEnumerable<NamingScheme> BuildAllForOutputRange(IEnumerable<IIo> outputs)
        {
            return BuildRangeSchemes(outputs, "Outputs ");
        }

        private static IEnumerable<NamingScheme> BuildRangeSchemes(IEnumerable<IIo> ios, string titlePrefix)
        {
            // Copies the items once, when enumeration of the schemes starts, so every command
            // works on the same array and a lazy source is not enumerated again on each execution.
            var ioArray = ios.ToArray();
            yield return new NamingScheme
            {
                Title = "Default",
                Apply = new AttachedCommandBehavior.SimpleCommand
                {
                    ExecuteDelegate = (parameter) => ResetToDefault(ioArray)
                }
            };

            foreach (var keyValue in rangeStarts)
            {
                var firstIndex = keyValue.Value;
                var title = titlePrefix + keyValue.Key;

                yield return new NamingScheme
                {
                    Title = title,
                    Apply = new AttachedCommandBehavior.SimpleCommand
                    {
                        ExecuteDelegate = (parameter) => NumberFrom(ioArray, firstIndex)
                    }
                };
            }
        }

        private static void ResetToDefault(IIo[] ios)
        {
            foreach (var io in ios)
                io.Name.Value = io.Name.DefaultValue;
        }

        /// <summary>
        /// Numbers the items in array order, so firstIndex 33 with three items gives the names
        /// "33", "34" and "35", formatted the same in every culture.
        /// </summary>
        private static void NumberFrom(IIo[] ios, int firstIndex)
        {
            var index = firstIndex;
            foreach (var io in ios)
                io.Name.Value = (index++).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
