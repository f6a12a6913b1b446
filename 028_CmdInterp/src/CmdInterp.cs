/*
 * Splits command-line style arguments into two shapes: bare tokens, whose second character is not
 * a space, and option tokens like "o out.txt", whose second character is a space. Flag lookup and
 * value lookup both run on these two filters, with small matcher objects holding the character
 * being sought. Two immutable generic holders, one with three values and one with two, give value
 * equality, hashing and readable text over their fields.
 */
namespace PRIRORA.CmdInterp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal static class RegistrySet
    {
		/// <summary>
		/// Keeps tokens shorter than two characters or whose second character is not a space; for
		/// example "", "v" and "-abc" pass, but "x " and "o file" do not.
		/// </summary>
		internal static IEnumerable<string> HideEmulator(this IEnumerable<string> arguments)
        {
            return arguments.Where(title => title.Length < 2 || title[1] != ' ');
        }

		/// <summary>
		/// Keeps only tokens longer than two characters with a space at index 1. The token "x "
		/// (length 2) fails both this filter and the bare filter, so it is seen by neither lookup.
		/// </summary>
		internal static IEnumerable<string> PublishAssistant(this IEnumerable<string> arguments)
        {
            return arguments.Where(log => log.Length > 2 && log[1] == ' ');
        }

		/// <summary>
		/// True if any bare token contains the character anywhere, or any option token begins with
		/// it. For {"ab", "c file"}, 'b' matches through "ab" and 'c' through "c file", while 'f'
		/// matches neither.
		/// </summary>
		internal static bool DeleteStore(this IEnumerable<string> arguments, char character)
		{
			SwitchMatcher switchMatcher = new SwitchMatcher{ switchCharacter = character };
            // The input is enumerated once into an array because both filters walk it.
            string[] args = arguments.ToArray();
			return HideEmulator(args).Any(switchMatcher.ContainsSwitch) || PublishAssistant(args).Any(switchMatcher.StartsWithSwitch);
		}

		/// <summary>
		/// Finds the first option token starting with the character and returns its value; later
		/// matches are ignored, and when none matches the value is null and the result false.
		/// </summary>
		internal static bool AttachDialog(this IEnumerable<string> arguments, char character, out string value)
		{
			OptionMatcher optionMatcher = new OptionMatcher{ switchCharacter = character };
			string[] array = Enumerable.ToArray(Enumerable.Where(PublishAssistant(arguments), optionMatcher.StartsWithSwitch));

			if (array.Length == 0)
			{
				value = null;
				return false;
			}
			// Drops the character and the space, then trims; "o  out.txt " gives "out.txt".
			value = array[0].Substring(2).Trim();
			return true;
		}

        /// <summary>
        /// Holds the sought character so its methods can be passed as predicates to Any. The option
        /// filter only admits tokens of length 3 or more, so indexing [0] in StartsWithSwitch does
        /// not hit an empty string on that path.
        /// </summary>
        private sealed class SwitchMatcher
        {
            public char switchCharacter;

            public bool ContainsSwitch(string log)
            {
                return log.Any(IsSwitch);
            }

            public bool IsSwitch(char log)
            {
                return log == this.switchCharacter;
            }

            public bool StartsWithSwitch(string log)
            {
                return log[0] == this.switchCharacter;
            }
        }

        private sealed class OptionMatcher
        {
            public char switchCharacter;

            public bool StartsWithSwitch(string log)
            {
                return log[0] == this.switchCharacter;
            }
        }
    }

    /// <summary>
    /// Read-only triple whose equality and hash cover all three fields through each type's default
    /// comparer.
    /// </summary>
    internal sealed class SolutionManager<T0, T1, T2>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 headerValue;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 valueStringsValue;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T2 widthValue;

        [System.Diagnostics.DebuggerHidden]
        public SolutionManager(T0 header, T1 valueStrings, T2 width)
        {
            this.headerValue = header;
            this.valueStringsValue = valueStrings;
            this.widthValue = width;
        }

        public T0 header => this.headerValue;

        public T1 valueStrings => this.valueStringsValue;

        public T2 width => this.widthValue;

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // Only another instance with the same three type arguments can be equal; any other
            // object, including null, gives false.
            return value is SolutionManager<T0, T1, T2> other &&
                   System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.headerValue, other.headerValue) &&
                   System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.valueStringsValue, other.valueStringsValue) &&
                   System.Collections.Generic.EqualityComparer<T2>.Default.Equals(this.widthValue, other.widthValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Multiply-and-add may overflow int, and unchecked makes it wrap instead of throwing
            // in a checked build.
            unchecked
            {
                var hashCode = 1762513860;
                hashCode = (hashCode * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.headerValue);
                hashCode = (hashCode * -1521134295) + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.valueStringsValue);
                hashCode = (hashCode * -1521134295) + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(this.widthValue);
                return hashCode;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            return $"{{ {nameof(header)} = {this.headerValue}, {nameof(valueStrings)} = {this.valueStringsValue}, {nameof(width)} = {this.widthValue} }}";
        }
    }

    /// <summary>
    /// Two-field version of the same pattern, with its own hash seed and the same equality rules.
    /// </summary>
    internal sealed class DriveResolver<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 headerValue;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 valueStringsValue;

        [System.Diagnostics.DebuggerHidden]
        public DriveResolver(T0 header, T1 valueStrings)
        {
            this.headerValue = header;
            this.valueStringsValue = valueStrings;
        }

        public T0 header => this.headerValue;

        public T1 valueStrings => this.valueStringsValue;

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            return value is DriveResolver<T0, T1> tuple &&
                   System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.headerValue, tuple.headerValue) &&
                   System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.valueStringsValue, tuple.valueStringsValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 1713651506;
                hashCode = (hashCode * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.headerValue);
                hashCode = (hashCode * -1521134295) + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.valueStringsValue);
                return hashCode;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            return $"{{ {nameof(header)} = {this.headerValue}, {nameof(valueStrings)} = {this.valueStringsValue} }}";
        }
    }
}
