/*
 * Argument descriptors that each pull one value out of already split input and record it in a
 * name-to-value dictionary under their own Name. Positional arguments take tokens from the front
 * of the first list. Switch arguments search the second list, which holds two shapes of token:
 * clusters such as "-ab", and value tokens whose second character is a space, such as "f out.txt".
 * Each ExtractArgumentValue both records its value and takes the used token (or switch character)
 * out of its list. Calling descriptors in turn over the same lists therefore hands each token to
 * one argument, and Dictionary.Add throws ArgumentException if a Name is recorded twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.UtilsLib;


namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Positional command arguments are mandatory, and have the form &lt;name&gt;,
    /// e.g., &lt;filepath&gt;.
    /// </summary>
    public class MandatoryArgument : Argument
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="currentCategory"></param>
        /// <param name="generatorHeader"></param>
        /// <param name="filterInitialized"></param>
        public MandatoryArgument(string currentCategory, string generatorHeader, params object[] filterInitialized)
            : base(currentCategory, string.Format(generatorHeader, filterInitialized))
        {
        }

        /// <summary>
        /// Resolves aggregate commands.
        /// </summary>
        /// <param name="currentCategory"></param>
        /// <param name="generatorHeader"></param>
        /// <param name="filterInitialized"></param>
        internal override bool ExtractArgumentValue(List<string> currentCategory, List<string> generatorHeader, Dictionary<string, string> filterInitialized)
        {
            // Returning false signals a usage error; positional arguments never look at the switch
            // list in generatorHeader.
            if (currentCategory.Count == 0)
            {
                Console.WriteLine(" Usage error: no value provided for mandatory argument '" + Name + "'");
                return false;
            }

            // For tokens {"a.txt", "b.txt"}, "a.txt" is stored under Name and removed, leaving
            // {"b.txt"} for the next positional argument; Remove drops the first equal element,
            // which is this index-0 token.
            string sigma = currentCategory[0];
            filterInitialized.Add(Name, sigma);
            currentCategory.Remove(sigma);
            
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("<{0}>", Name);
        }
    }

    /// <summary>
    /// Optional prefix command arguments are square-bracket surrounded list of arguments, like "[&lt;inputFilePath&gt;].
    /// We only can support one of these, of course, and it must be the last one specified.
    /// </summary>
    public class OptionalArgument : Argument
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="currentCategory"></param>
        /// <param name="generatorHeader"></param>
        /// <param name="filterInitialized"></param>
        public OptionalArgument(string currentCategory, string generatorHeader, params object[] filterInitialized)
            : base(currentCategory, string.Format(generatorHeader, filterInitialized))
        {
        }

        /// <summary>
        /// Resolves aggregate command arguments.
        /// </summary>
        /// <param name="currentCategory"></param>
        /// <param name="generatorHeader"></param>
        /// <param name="filterInitialized"></param>
        internal override bool ExtractArgumentValue(List<string> currentCategory, List<string> generatorHeader, Dictionary<string, string> filterInitialized)
        {
            // With no token left nothing is stored and true is still returned, so the caller finds
            // no key for Name instead of an error.
            if (currentCategory.Count > 0)
            {
                // Remove the next token from the list of unallocated tokens
                string sigma = currentCategory[0];

                // Associate the token with the parameter
                filterInitialized.Add(Name, sigma);
                currentCategory.Remove(sigma);
            }

            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("[{0}]", Name);
        }
    }

    /// <summary>
    /// The two filters below split switch tokens by whether the second character is a space; a
    /// two-character token such as "f " falls into neither set.
    /// </summary>
    internal static class SwitchTokenExtensions
    {
        internal static IEnumerable<string> ProcessVector(this IEnumerable<string> currentCategory)
        {
            // "-ab" and "x" pass this filter, "f out.txt" does not.
            return currentCategory.Where(token => token.Length < 2 || token[1] != ' ');
        }

        internal static IEnumerable<string> ConnectStream(this IEnumerable<string> currentCategory)
        {
            // Length above two ensures a value follows the space, so "f out.txt" passes and "f "
            // does not.
            return currentCategory.Where(token => token.Length > 2 && token[1] == ' ');
        }

        internal static bool FormatAction(this IEnumerable<string> currentCategory, Char generatorHeader)
        {
            // In a cluster any character counts, so "-ab" reports a match for 'a', 'b' and '-'; in
            // a value token only the first character counts.
            return (from forwardSource in currentCategory.ProcessVector()
                    where forwardSource.Any(c => c == generatorHeader)
                    select forwardSource).Any()
                    || (from forwardSource in currentCategory.ConnectStream()
                        where forwardSource[0] == generatorHeader
                        select forwardSource).Any();

        }

        internal static bool ResolveCommand(this IEnumerable<string> currentCategory, Char generatorHeader, out string filterInitialized)
        {
            string[] forwardTarget = (from forwardSource in currentCategory.ConnectStream()
                                      where forwardSource[0] == generatorHeader
                                      select forwardSource).ToArray();
            if (forwardTarget.Length == 0)
            {
                filterInitialized = null;
                return false;
            }

            // Only the first matching token is used; "f  out.txt" yields "out.txt", since
            // Substring(2) skips the switch character and the space and Trim removes the extra
            // blanks.
            filterInitialized = forwardTarget.First().Substring(2).Trim();
            return true;

        }
    }

    public class SwitchArgument : Argument
    {
        /// <summary>
        /// The description is a composite format string filled from firstUserData, so literal
        /// braces in it must be doubled or string.Format throws FormatException.
        /// </summary>
        public SwitchArgument(Char currentCategory, string generatorHeader, string filterInitialized, params object[] firstUserData)
            : base(generatorHeader, string.Format(filterInitialized, firstUserData))
        {
            SwitchChar = currentCategory;
        }

        public Char SwitchChar { get; private set; }

        internal override bool ExtractArgumentValue(List<string> currentCategory, List<string> generatorHeader, Dictionary<string, string> filterInitialized)
        {
            // A plain switch carries no value, so its presence is recorded as an empty string
            // under Name.
            if (generatorHeader.FormatAction(SwitchChar))
            {
                filterInitialized.Add(Name, "");
                FreeClient(generatorHeader);
            }
            return true;
        }

        protected virtual bool FreeClient(List<string> currentCategory)
        {
            // Only cluster tokens are searched here; a value-shaped token is left as it is.
            foreach (string forwardSource in currentCategory.ProcessVector())
            {
                if (forwardSource.Any(CloseAction))
                {
                    int forwardIndex = currentCategory.IndexOf(forwardSource);
                    // Only the first occurrence of the character is cut, so for "-ab" and switch a
                    // the token becomes "-b". A token left empty is removed entirely.
                    string forwardValue = forwardSource.Remove(forwardSource.IndexOf(SwitchChar), 1);
                    if (forwardValue.Length > 0)
                    {
                        currentCategory[forwardIndex] = forwardValue;
                    }
                    else
                    {
                        currentCategory.Remove(forwardSource);
                    }
                    // Returning straight after editing the list ends the lazy enumeration, which
                    // would throw InvalidOperationException if it went on over the changed list;
                    // only the first matching token is edited.
                    return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            // A switch 'v' named verbose prints as "[-v verbose]".
            return string.Format("[-{0} {1}]", SwitchChar, Name);
        }

        private bool CloseAction(Char currentCategory)
        {
            return currentCategory == SwitchChar;
        }
    }

    public class SwitchValueArgument : SwitchArgument
    {
        public SwitchValueArgument(Char currentCategory, string generatorHeader, string filterInitialized, params object[] firstUserData)
            : base(currentCategory, generatorHeader, filterInitialized, firstUserData)
        {
        }

        internal override bool ExtractArgumentValue(List<string> currentCategory, List<string> generatorHeader, Dictionary<string, string> filterInitialized)
        {
            string forwardBase;
            // ResolveCommand leaves forwardBase null and returns false when no value token starts
            // with SwitchChar, so nothing is recorded.
            if (generatorHeader.ResolveCommand(SwitchChar, out forwardBase))
            {
                filterInitialized.Add(Name, forwardBase);
                FreeClient(generatorHeader);
            }
            return true;
        }

        protected override bool FreeClient(List<string> currentCategory)
        {
            foreach (string forwardSource in from forwardSource in currentCategory.ConnectStream()
                                             where Publish(forwardSource)
                                             select forwardSource)
            {
                // Removes the first value token that starts with SwitchChar, the same token
                // ResolveCommand read from, and returns at once for the same enumeration reason as
                // the base method.
                currentCategory.Remove(forwardSource);
                return true;
            }
            return false;
        }

        private bool Publish(string currentCategory)
        {
            // Index 0 always exists here, since ConnectStream only yields tokens longer than two
            // characters.
            return currentCategory[0] == SwitchChar;
        }
    }
}
