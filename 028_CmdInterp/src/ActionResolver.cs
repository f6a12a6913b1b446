/*
 * Handles a switch that carries a value in the same token, as the switch character, a space and
 * the value, such as "o out.txt". RegisterPath reads the value through the Image helpers, stores
 * it under Name and then removes that token through the overridden SearchMenuItem.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Add entry to arguments for a flag switch with argument, flag followed by a space, then the value
    /// </summary>
    public class ActionResolver : VectorFactory
    {
        public ActionResolver(char switchCharacter, string name,
                                          string description, params object[] formatArgs)
            : base(switchCharacter, name, string.Format(description, formatArgs))
        {
        }

        #region Content
        /// <summary>
        /// Always returns true, so a missing value switch never fails parsing, and Add throws
        /// ArgumentException if Name is already in values.
        /// </summary>
        internal override bool RegisterPath(
            List<string> positional, List<string> switches,
            Dictionary<string, string> values)
        {
            string tkn;
            if (switches.SearchMenuItem(SwitchChar, out tkn))
            {
                values.Add(Name, tkn);
                SearchMenuItem(switches);
            }
            return true;
        }

        protected override bool SearchMenuItem(List<string> switches)
        {
            // Only the first valued token starting with SwitchChar is removed, which is the one
            // whose value was read.
            var delims = switches.RegisterPath().Where(StartsWithSwitch).ToArray();
            foreach (var delim in delims)
            {
                switches.Remove(delim);
                return true;
            }
            return false;
        }
        #endregion

        #region Helper Methods
        private bool StartsWithSwitch(string token)
        {
            return token[0] == SwitchChar;
        }
        #endregion
    }
}
